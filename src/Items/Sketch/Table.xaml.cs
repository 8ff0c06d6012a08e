using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace UISketch.Items.Sketch {
    /// <summary>
    /// Interaction logic for Table.xaml
    /// </summary>

    public partial class Table {
        /// <summary>
        /// View for the Table item type.
        /// </summary>
        public Table() {
            InitializeComponent();
        }
    }
}
