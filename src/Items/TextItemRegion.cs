/*
 * A panel that keeps a two-way link with its item: setting Item makes the new item's
 * TextItemRegion point back at this panel and unlinks the previous item. Its measure pass chains
 * each child's desired size into the next and replaces an infinite result with 100. Its arrange
 * pass layers every child over the whole area from the top-left corner.
 */
using System.Windows;
using System.Windows.Controls;

namespace UISketch.Items
{
    public class TextItemRegion : Panel
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(IItemRepresentation), typeof(TextItemRegion),
                                        new PropertyMetadata(null, OnItemChanged));

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextItemRegion region = d as TextItemRegion;
            if (region == null)
                return;

            region.OnItemPropertyChanged(e);
        }

        private void OnItemPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            IItemRepresentation oldValue = e.OldValue as IItemRepresentation;
            IItemRepresentation newValue = e.NewValue as IItemRepresentation;

            // The old item is unlinked only if it still points here, so an item already moved to
            // another region keeps that newer link.
            if (oldValue != null && oldValue.TextItemRegion == this)
                oldValue.TextItemRegion = null;

            if (newValue != null)
                newValue.TextItemRegion = this;
        }

        public IItemRepresentation Item
        {
            get { return GetValue(ItemProperty) as IItemRepresentation; }
            set { SetValue(ItemProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement el in Children)
            {
                // make this measure happen every time
                el.InvalidateMeasure();

                // so that each child can see the amount left over from the one before it (this works when the panel is
                // 'StackPanel'-like)
                el.Measure(availableSize);
                // The last child's desired size becomes the panel's result, for example (80, 20)
                // if that child asked for it.
                availableSize = el.DesiredSize;
            }

            if (double.IsInfinity(availableSize.Width))
                availableSize.Width = 100;

            if (double.IsInfinity(availableSize.Height))
                availableSize.Height = 100;

            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement el in Children)
                el.Arrange(new Rect(new Point(0, 0), finalSize));

            return finalSize;
        }
    }
}
