namespace UISketch.Items.Realistic
{
    /// <summary>
    /// Interaction logic for window.xaml
    /// </summary>
    public partial class Window
    {
        /// <summary>
        /// Loads window.xaml; named elements in the markup are null until here.
        /// </summary>
        public Window()
        {
            InitializeComponent();
        }
    }
}
