/*
 * A user control that exposes a Pages list and a CurrentPage as dependency properties for binding;
 * it has no code-behind logic.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using UISketch.Model;

namespace UISketch.Controls.QuickPageChooser
{
    public partial class PopupPages : UserControl
    {
        /// <summary>
        /// The page list
        /// </summary>
        public static readonly DependencyProperty PagesProperty =
            DependencyProperty.Register("Pages", typeof(ObservableCollection<ISketchPage>), typeof(PopupPages));

        /// <summary>
        /// The selected page
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(ISketchPage), typeof(PopupPages));

        /// <summary>
        /// CTOR
        /// </summary>
        public PopupPages()
        {
            InitializeComponent();
            // Each instance gets its own empty collection here rather than through a metadata
            // default, which every instance would share. A binding can still replace it.
            Pages = new ObservableCollection<ISketchPage>();
        }

        /// <summary>
        /// The page list
        /// </summary>
        public ObservableCollection<ISketchPage> Pages
        {
            get { return GetValue(PagesProperty) as ObservableCollection<ISketchPage>; }
            set { SetValue(PagesProperty, value); }
        }

        /// <summary>
        /// The current page
        /// </summary>
        public ISketchPage CurrentPage
        {
            // CurrentPage has no default, so it is null until it is bound or set.
            get { return GetValue(CurrentPageProperty) as ISketchPage; }
            set { SetValue(CurrentPageProperty, value); }
        }
    }
}
