/*
 * Maps a bound value to a visibility: null gives Collapsed and anything else gives Visible, while
 * converting back returns null.
 */
namespace UISketch.Items
{
  using System;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Data;
  class NullVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Collapsed, unlike Hidden, also removes the element from layout, so it takes no space.
      if (value == null)
        return Visibility.Collapsed;
      return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }
  }
}
