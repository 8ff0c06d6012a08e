namespace UISketch.Items.Realistic
{
	/// <summary>
	/// Interaction logic for ComboBox.xaml
	/// </summary>
	public partial class ComboBox : SketchItemUi
	{
		/// <summary>
		/// Visual content comes from ComboBox.xaml.
		/// </summary>
		public ComboBox()
		{
			InitializeComponent();
		}
	}
}
