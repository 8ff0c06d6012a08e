namespace UISketch.Items.Realistic
{
    /// <summary>
    /// Interaction logic for scrollregion.xaml
    /// </summary>
    public partial class ScrollRegion
    {
        /// <summary>
        /// Loads scrollregion.xaml; named elements cannot be used before this call.
        /// </summary>
        public ScrollRegion()
        {
            InitializeComponent();
        }
    }
}
