namespace UISketch.Items.Realistic
{
    /// <summary>
    /// Interaction logic for textbox.xaml
    /// </summary>
    public partial class TextBox
    {
        /// <summary>
        /// Loads textbox.xaml; named markup elements are null before this call.
        /// </summary>
        public TextBox()
        {
            InitializeComponent();
        }
    }
}
