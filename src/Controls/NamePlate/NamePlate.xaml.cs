/*
 * A user control whose Text dependency property controls its visibility, hiding it while the text
 * is empty, and raises PropertyChanged for "Text". Pressing Return in the m_Name box commits its
 * binding and moves focus to the next element.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace UISketch.Controls.NamePlate
{
    /// <summary>
    /// A label and textbox spanning both controls
    /// </summary>
    public partial class NamePlate : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The dependency property for the text.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(NamePlate),
            new PropertyMetadata("", OnTextChanged));

        public NamePlate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The metadata calls this static callback on every change of Text, whether the change
        /// comes from code or from a binding.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NamePlate plate = d as NamePlate;
            if (plate == null)
            {
                return;
            }

            plate.OnPropertyChanged("Text");

            plate.OnItemPropertyChanged(e);
        }

        /// <summary>
        /// The callback runs only when Text changes, so the default empty text leaves the initial
        /// Visibility untouched.
        /// </summary>
        private void OnItemPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(Text))
            {
                // Hidden rather than Collapsed keeps the layout space, so neighbours do not shift
                // when text appears.
                Visibility = Visibility.Hidden;
            }
            else
            {
                Visibility = Visibility.Visible;
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            PropertyChangedEventHandler localHandler = PropertyChanged;
            if (localHandler != null)
            {
                localHandler(this, new PropertyChangedEventArgs(propName));
            }
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // UpdateSource writes the typed text to the source before focus moves on, whatever
                // the binding's update trigger is.
                BindingExpression binding = m_Name.GetBindingExpression(TextBox.TextProperty);
                if (binding != null) { binding.UpdateSource(); }

                UIElement element = Keyboard.FocusedElement as UIElement;
                if (element != null) { element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)); }
                e.Handled = true;
            }
        }
    }
}
