using System.Windows;
using System.Windows.Controls;
using UISketch.Items.BorderedCanvas;

namespace UISketch.Items.Sketch {
    /// <summary>
    /// Interaction logic for Window.xaml
    /// </summary>

    public partial class Window {
        public Window() {
            InitializeComponent();
            RepresentedItem = new FakeItem("Window");
        }
    }
}
