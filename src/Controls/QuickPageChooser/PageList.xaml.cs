using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using UISketch.Model;

namespace UISketch.Controls.QuickPageChooser
{
    /// <summary>
    /// List the pages, plus allow selection from keyboard
    /// </summary>
    public partial class PageList : UserControl
    {
        /// <summary>
        /// The page list
        /// </summary>
        public static readonly DependencyProperty PagesProperty =
            DependencyProperty.Register("Pages", typeof(ObservableCollection<ISketchPage>), typeof(PageList));

        /// <summary>
        /// The selected page
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(ISketchPage), typeof(PageList));

        /// <summary>
        /// The control's page
        /// </summary>
        public static readonly DependencyProperty ThisPageProperty =
            DependencyProperty.RegisterAttached("ThisPage", typeof(ISketchPage), typeof(PageList));

        /// <summary>
        /// CTOR
        /// </summary>
        public PageList()
        {
            InitializeComponent();
            // Starts with an empty list so the ItemsSource binding has a collection before one is
            // assigned.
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
            get { return GetValue(CurrentPageProperty) as ISketchPage; }
            set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// Set the page a control represents
        /// </summary>
        public static void SetThisPage(UIElement element, ISketchPage page)
        {
            element.SetValue(ThisPageProperty, page);
        }

        /// <summary>
        /// Get the page a control represents
        /// </summary>
        public static ISketchPage GetThisPage(UIElement element)
        {
            return element.GetValue(ThisPageProperty) as ISketchPage;
        }

        private void SelectPage(object sender, MouseButtonEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) { return; }
            ISketchPage page = GetThisPage(element);
            if (page == null) { return; }
            // Rows with no page let the click pass through unhandled.
            e.Handled = true;
            CurrentPage = page;
        }

        /// <summary>
        /// The type-down box takes the keyboard when the list is shown, so typing narrows the list at once.
        /// </summary>
        private void FocusTypeDownText(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible) { Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => m_TypeDownText.Focus())); }
        }

        /// <summary>
        /// Leaving the list with the mouse drops any typed text and moves focus away from the box.
        /// </summary>
        private void ClearTypeDownText(object sender, EventArgs e)
        {
            m_TypeDownText.Text = "";
            m_TypeDownText.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
        }
    }
}
