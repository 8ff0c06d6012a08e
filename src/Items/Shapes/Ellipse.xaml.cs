namespace UISketch.Items.Shapes
{
    /// <summary>
    /// Interaction logic for ellipse.xaml
    /// </summary>
    public partial class Ellipse
    {
        /// <summary>
        /// Loads ellipse.xaml; named markup elements stay null before this call.
        /// </summary>
        public Ellipse()
        {
            InitializeComponent();
        }
    }
}
