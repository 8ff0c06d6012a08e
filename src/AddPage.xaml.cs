/*
 * A user control whose constructor only loads its XAML-defined content and adds no behavior of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using UISketch.Controls;
using UISketch.Model;

namespace UISketch
{
    /// <summary>
    /// Interaction logic for AddPage.xaml
    /// </summary>
    public partial class AddPage : UserControl
    {
        public AddPage()
        {
            this.InitializeComponent();
        }
    }
}
