using System.Windows;
using System.Windows.Controls;

namespace UISketch.Items.Sketch {
    /// <summary>
    /// Interaction logic for RadioUnchecked.xaml
    /// </summary>

    public partial class RadioUnchecked {
        /// <summary>
        /// View used for the RadioButton item type.
        /// </summary>
        public RadioUnchecked() {
            InitializeComponent();
        }
    }
}
