namespace UISketch.ItemManipulation
{
    public partial class HorizontalAlignmentChooser
    {
	    public HorizontalAlignmentChooser()
	    {
		    // Value has no default-change callback, so the button of the default, Left, is checked
		    // here.
		    InitializeComponent();
		    m_AlignLeft.IsChecked = true;
	    }
    }
}
