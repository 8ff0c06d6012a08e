using System.Windows;
using System.Windows.Controls;
using UISketch.Model;
using UISketch.Model.Changes;

namespace UISketch.Items.Sketch {
    /// <summary>
    /// Interaction logic for Label.xaml
    /// </summary>

    public partial class Label {
        /// <summary>
        /// View for the Label item type.
        /// </summary>
        public Label() {
            InitializeComponent();
        }
    }
}
