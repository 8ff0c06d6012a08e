namespace UISketch.Items.Realistic
{
	/// <summary>
	/// Interaction logic for Button.xaml
	/// </summary>
	public partial class Button : SketchItemUi
	{
		/// <summary>
		/// Visual content comes from Button.xaml.
		/// </summary>
		public Button()
		{
			InitializeComponent();
		}
	}
}
