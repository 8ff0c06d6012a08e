namespace UISketch.Items.Shapes
{
    /// <summary>
    /// Interaction logic for image.xaml
    /// </summary>
    public partial class Image
    {
        /// <summary>
        /// Loads image.xaml; named elements cannot be used before this call.
        /// </summary>
        public Image()
        {
            InitializeComponent();
        }
    }
}
