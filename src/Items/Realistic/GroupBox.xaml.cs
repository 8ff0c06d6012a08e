namespace UISketch.Items.Realistic
{
	/// <summary>
	/// Interaction logic for GroupBox.xaml
	/// </summary>
	public partial class GroupBox : SketchItemUi
	{
		/// <summary>
		/// Visual content comes from GroupBox.xaml.
		/// </summary>
		public GroupBox()
		{
			InitializeComponent();
		}
	}
}
