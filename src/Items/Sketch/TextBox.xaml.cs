using System.Windows;
using System.Windows.Controls;

namespace UISketch.Items.Sketch {
    /// <summary>
    /// Interaction logic for TextBox.xaml
    /// </summary>

    public partial class TextBox {
        /// <summary>
        /// View for the TextBox item type.
        /// </summary>
        public TextBox() {
            InitializeComponent();
        }
    }
}
