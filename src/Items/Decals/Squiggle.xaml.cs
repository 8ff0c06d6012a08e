namespace UISketch.Items.Decals
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Squiggle.xaml
    /// </summary>
    public partial class Squiggle : UserControl
    {
        public Squiggle()
        {
            InitializeComponent();
        }
    }
}
