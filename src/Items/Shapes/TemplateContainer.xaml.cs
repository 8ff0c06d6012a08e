namespace UISketch.Items.Shapes
{
    /// <summary>
    /// Interaction logic for templatecontainer.xaml
    /// </summary>
    public partial class TemplateContainer
    {
        /// <summary>
        /// Loads templatecontainer.xaml; named elements stay null before this call runs.
        /// </summary>
        public TemplateContainer()
        {
            InitializeComponent();
        }
    }
}
