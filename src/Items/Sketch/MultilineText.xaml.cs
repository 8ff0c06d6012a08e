using System.Windows;
using System.Windows.Controls;

namespace UISketch.Items.Sketch {
    /// <summary>
    /// Interaction logic for MultilineText.xaml
    /// </summary>

    public partial class MultilineText {
        /// <summary>
        /// View for the MultilineText item type.
        /// </summary>
        public MultilineText() {
            InitializeComponent();
        }
    }
}
