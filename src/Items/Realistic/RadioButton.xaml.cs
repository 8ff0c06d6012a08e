namespace UISketch.Items.Realistic
{
    /// <summary>
    /// Interaction logic for radiobutton.xaml
    /// </summary>
    public partial class RadioButton
    {
        /// <summary>
        /// Loads radiobutton.xaml; named markup elements stay null until this call returns.
        /// </summary>
        public RadioButton()
        {
            InitializeComponent();
        }
    }
}
