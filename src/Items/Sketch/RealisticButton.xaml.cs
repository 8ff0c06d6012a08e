using System.Windows;
using System.Windows.Controls;

namespace UISketch.Items.Sketch {
    /// <summary>
    /// Interaction logic for RealisticButton.xaml
    /// </summary>

    public partial class RealisticButton {
        /// <summary>
        /// View for a more realistic button look.
        /// </summary>
        public RealisticButton() {
            InitializeComponent();
        }
    }
}
