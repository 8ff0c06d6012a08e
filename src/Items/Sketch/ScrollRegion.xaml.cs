using System.Windows;
using System.Windows.Controls;

namespace UISketch.Items.Sketch {
    /// <summary>
    /// Interaction logic for ScrollRegion.xaml
    /// </summary>

    public partial class ScrollRegion {
        /// <summary>
        /// View for the ScrollRegion item type.
        /// </summary>
        public ScrollRegion() {
            InitializeComponent();
        }
    }
}
