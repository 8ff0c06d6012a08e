namespace UISketch.ItemManipulation
{
    public partial class HorizontalAlignmentChooser
    {
	    public HorizontalAlignmentChooser()
	    {
		    // Value has no default-change callback, so no radio button is checked until Value is
		    // first set to something other than Left.
		    InitializeComponent();
	    }
    }
}
