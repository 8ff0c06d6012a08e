/*
 * Arranges its children in one horizontal row: their measured widths are scaled so that together
 * they fill the panel's width, and every child is stretched to the full height.
 */
using System.Windows;
using System.Windows.Controls;

namespace UISketch.Items {
    internal class StretchPanel: Panel {

        protected override Size MeasureOverride(Size availableSize) {
            foreach(UIElement child in Children) {
                child.InvalidateMeasure();
                child.Measure(availableSize);
            }
            // WPF rejects an infinite size returned from MeasureOverride, so an unbounded
            // dimension falls back to 100.
            if(double.IsInfinity(availableSize.Width))
                availableSize.Width = 100.0;
            if(double.IsInfinity(availableSize.Height))
                availableSize.Height = 100.0;

            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            double totalX = 0.0;
            foreach(UIElement child in Children) {
                totalX += child.DesiredSize.Width;
            }

            // If every child wants zero width, the scale is 0 and each child is arranged with zero
            // width instead of dividing by zero.
            double scaleFactor = totalX > 0.0 ? finalSize.Width/totalX : 0.0;

            double currentX = 0.0;
            foreach(UIElement child in Children) {
                var desiredSize = child.DesiredSize;
                desiredSize.Height = finalSize.Height;
                double targetThisX = desiredSize.Width * scaleFactor;
                if(targetThisX < 0.0)
                    targetThisX = 0;
                // Left edges are floored and each width reaches the floor of the running end. For
                // three children scaled to 10.4, this gives x=0 w=10, x=10 w=10 and x=20 w=11, so
                // rounding never leaves gaps.
                desiredSize.Width = System.Math.Floor(currentX + targetThisX - System.Math.Floor(currentX));
                child.Arrange(new Rect(new Point(System.Math.Floor(currentX), 0.0), desiredSize));
                currentX += targetThisX;
            }

            return finalSize;
        }
    }
}
