namespace UISketch.Items.Shapes
{
    /// <summary>
    /// Interaction logic for rectangle.xaml
    /// </summary>
    public partial class Rectangle
    {

        /// <summary>
        /// Loads rectangle.xaml; named markup elements are null until this call.
        /// </summary>
        public Rectangle()
        {
            InitializeComponent();
        }
    }
}
