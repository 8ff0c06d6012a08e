

namespace UISketch.Items.Sketch
{
    /// <summary>
    /// Interaction logic for button.xaml
    /// </summary>
    public partial class Button
    {
        public Button()
        {
            InitializeComponent();
            // Set after the markup loads, so this value replaces any RepresentedItem the XAML
            // assigned.
            RepresentedItem = new SketchItemUi.FakeItem("Button"); 
        }
    }
}
