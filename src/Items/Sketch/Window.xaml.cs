/*
 * Loads the Window visual's XAML, then sets RepresentedItem to a new FakeItem built from "Window".
 */
using System.Windows;
using System.Windows.Controls;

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
