using System.Windows;
using System.Windows.Controls;

namespace UISketch.Items.Sketch {
    /// <summary>
    /// Interaction logic for TabView.xaml
    /// </summary>

    public partial class TabView {
        /// <summary>
        /// View for the TabView item type.
        /// </summary>
        public TabView() {
            InitializeComponent();
        }
    }
}
