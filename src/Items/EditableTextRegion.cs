/*
 * A panel that carries text layout settings and an item reference as dependency properties, and
 * layers all of its children on the same area. Setting Item runs OnItemChanged, which raises the
 * INotifyPropertyChanged event for "Item" through OnPropertyChanged and then calls an instance
 * hook. Measuring passes each child's desired size on as the next child's constraint. Arranging
 * then gives every child the full final rectangle from the top-left corner, so children overlap.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UISketch.Items
{
    public class EditableTextRegion : Panel, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for the PropertyChanged event; the event's add and remove accessors
        /// combine into and remove from this field.
        /// </summary>
        private PropertyChangedEventHandler m_PropertyChanged;

        public EditableTextRegion()
        {
            // A transparent background makes the whole region hit-testable, even when its text is empty.
            Background = Brushes.Transparent;
        }

        /// <summary>
        /// The registered defaults match the fallbacks in the CLR getters below, so unset
        /// properties read as centred, non-wrapping text.
        /// </summary>
        public static readonly DependencyProperty TextHorizontalAlignmentProperty =
            DependencyProperty.Register("TextHorizontalAlignment", typeof(HorizontalAlignment), typeof(EditableTextRegion),
                                        new PropertyMetadata(HorizontalAlignment.Center));
        public static readonly DependencyProperty TextVerticalAlignmentProperty =
            DependencyProperty.Register("TextVerticalAlignment", typeof(VerticalAlignment), typeof(EditableTextRegion),
                                        new PropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(EditableTextRegion),
                                        new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextIndexProperty =
            DependencyProperty.Register("TextIndex", typeof(int), typeof(EditableTextRegion),
                                        new PropertyMetadata(-1));

        public static readonly DependencyProperty MultilineProperty =
            DependencyProperty.Register("Multiline", typeof(bool), typeof(EditableTextRegion),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Kept private, so outside code reaches it only through the Item wrapper; each change of
        /// value calls OnItemChanged.
        /// </summary>
        private static readonly DependencyProperty s_ItemProperty =
            DependencyProperty.Register("Item", typeof(IItemRepresentation), typeof(EditableTextRegion),
                                        new PropertyMetadata(null, OnItemChanged));

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableTextRegion region = d as EditableTextRegion;
            if (region == null)
                return;

            // Tell wpf that what we got back from Item has been changed.
            region.OnPropertyChanged("Item");

            region.OnItemPropertyChanged(e);
        }

        private void OnItemPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public IItemRepresentation Item
        {
            get { return GetValue(s_ItemProperty) as IItemRepresentation; }
            set { SetValue(s_ItemProperty, value); }
        }

        public HorizontalAlignment TextHorizontalAlignment
        {
            // Casting the boxed value to a nullable lets a null stored value fall back to Center
            // instead of throwing while unboxing.
            get { return (HorizontalAlignment?)GetValue(TextHorizontalAlignmentProperty) ?? HorizontalAlignment.Center; }
            set { SetValue(TextHorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment TextVerticalAlignment
        {
            get { return (VerticalAlignment?)GetValue(TextVerticalAlignmentProperty) ?? VerticalAlignment.Center; }
            set { SetValue(TextVerticalAlignmentProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping?)GetValue(TextWrappingProperty) ?? TextWrapping.NoWrap; }
            set { SetValue(TextWrappingProperty, value); }
        }

        public int TextIndex
        {
            get { return (int?)GetValue(TextIndexProperty) ?? -1; }
            set { SetValue(TextIndexProperty, value); }
        }

        public bool Multiline
        {
            get { return (bool?)GetValue(MultilineProperty) ?? false; }
            set { SetValue(MultilineProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { m_PropertyChanged += value; }
            remove { m_PropertyChanged -= value; }
        }

        private void OnPropertyChanged(string propName)
        {
            // Copying the delegate first means a handler removed after the null check cannot leave
            // a null delegate to be invoked.
            var handler = m_PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Each child is measured against the previous child's desired size rather than the
            // panel's own size, and the last desired size becomes the panel's result; with no
            // children the available size is returned unchanged.
            foreach (UIElement el in Children)
            {
                // make this measure happen every time
                el.InvalidateMeasure();

                // so that each child can see the amount left over from the one before it (this works when the panel is
                // 'StackPanel'-like)
                el.Measure(availableSize);
                // Example: given (300, infinity) with children A then B, if A desires (80, 20)
                // then B is measured in (80, 20), and B's desired size is what the panel reports.
                availableSize = el.DesiredSize;
            }

            // WPF rejects an infinite desired size, so an unbounded axis becomes 100; for example,
            // no children in (200, infinity) gives (200, 100).
            if (double.IsInfinity(availableSize.Width))
                availableSize.Width = 100;

            if (double.IsInfinity(availableSize.Height))
                availableSize.Height = 100;

            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Every child is placed at the origin with the whole final size, so children are
            // layered rather than stacked.
            foreach (UIElement el in Children)
                el.Arrange(new Rect(new Point(0, 0), finalSize));

            return finalSize;
        }
    }
}
