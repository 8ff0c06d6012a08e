/*
 * A panel that holds one finder entry and stores the entry's name in ItemName, so a click inside
 * it can be traced back to that entry. It sizes itself from its children.
 */
using System.Windows;
using System.Windows.Controls;

namespace UISketch.Controls.ItemFinder
{
    internal class FoundItemPanel : Panel
    {
        /// <summary>
        /// The name of the item this panel represents
        /// </summary>
        public static readonly DependencyProperty ItemNameProperty =
            DependencyProperty.Register("ItemName", typeof(string), typeof(FoundItemPanel));

        public string ItemName
        {
            get { return GetValue(ItemNameProperty) as string; }
            set { SetValue(ItemNameProperty, value); }
        }

        /// <summary>
        /// Overridden to measure the children
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Each child is measured using the previous child's desired size as its available
            // space. The result is the last child's desired size, or the incoming size when there
            // are no children. Any infinite dimension becomes 100.
            foreach (UIElement child in Children)
            {
                child.InvalidateMeasure();
                child.Measure(availableSize);
                availableSize = child.DesiredSize;
            }
            if (double.IsInfinity(availableSize.Width)) { availableSize.Width = 100; }
            if (double.IsInfinity(availableSize.Height)) { availableSize.Height = 100; }
            return availableSize;
        }
        
        /// <summary>
        /// Overridden to arrange the children
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                // All children are stacked at the origin, and each fills the whole final size.
                child.Arrange(new Rect(new Point(0, 0), finalSize));
            }
            return finalSize;
        }
    }
}
