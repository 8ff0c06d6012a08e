namespace UISketch.Items.Realistic
{
    /// <summary>
    /// Interaction logic for tabview.xaml
    /// </summary>
    public partial class TabView
    {
        /// <summary>
        /// Loads tabview.xaml; named elements in the markup stay null until here.
        /// </summary>
        public TabView()
        {
            InitializeComponent();
        }
    }
}
