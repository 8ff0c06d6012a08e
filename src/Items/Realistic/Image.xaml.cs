namespace UISketch.Items.Realistic
{
    /// <summary>
    /// Interaction logic for image.xaml
    /// </summary>
    public partial class Image
    {
        /// <summary>
        /// Loads image.xaml; named elements in the markup are null before this call.
        /// </summary>
        public Image()
        {
            InitializeComponent();
        }
    }
}
