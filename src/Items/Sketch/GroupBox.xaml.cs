namespace UISketch.Items.Sketch
{
    /// <summary>
    /// Interaction logic for groupbox.xaml
    /// </summary>
    public partial class GroupBox
    {
        /// <summary>
        /// Loads groupbox.xaml; named markup elements stay null until this call.
        /// </summary>
        public GroupBox()
        {
            InitializeComponent();
        }
    }
}
