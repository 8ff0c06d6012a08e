namespace UISketch.Items.Sketch
{
    /// <summary>
    /// Interaction logic for combobox.xaml
    /// </summary>
    public partial class ComboBox
    {
        /// <summary>
        /// Loads combobox.xaml; named elements cannot be used before this call.
        /// </summary>
        public ComboBox()
        {
            InitializeComponent();
        }
    }
}
