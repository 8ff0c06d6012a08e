/*
 * A panel that stacks all children over the same full area. During measure, each child's desired
 * size becomes the space offered to the next child, so the last child's size wins, with infinite
 * dimensions replaced by 100.
 */
using System.Windows;
using System.Windows.Controls;

namespace UISketch.ItemManipulation
  {
  public class ClickableControlRegion : Panel
    {
    protected override Size MeasureOverride(Size availableSize)
      {
      foreach (UIElement element in Children)
        {
        element.InvalidateMeasure();
        element.Measure(availableSize);
        availableSize = element.DesiredSize;
        }

      if (double.IsInfinity(availableSize.Width))
        availableSize.Width = 100;
      if (double.IsInfinity(availableSize.Height))
        availableSize.Height = 100;

      return availableSize;
      }

    protected override Size ArrangeOverride(Size finalSize)
      {
      foreach (UIElement element in Children)
        element.Arrange(new Rect(new Point(), finalSize));

      return finalSize;
      }
    }
  }
