namespace UISketch.Items.Sketch
{
    /// <summary>
    /// Interaction logic for checkbox.xaml
    /// </summary>
    public partial class CheckBox
    {
        /// <summary>
        /// Loads checkbox.xaml; named markup elements are null before this call.
        /// </summary>
        public CheckBox()
        {
            InitializeComponent();
        }
    }
}
