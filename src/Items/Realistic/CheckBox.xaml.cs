namespace UISketch.Items.Realistic
{
	/// <summary>
	/// Interaction logic for CheckBox.xaml
	/// </summary>
	public partial class CheckBox : SketchItemUi
	{
		/// <summary>
		/// Visual content comes from CheckBox.xaml.
		/// </summary>
		public CheckBox()
		{
			InitializeComponent();
		}
	}
}
