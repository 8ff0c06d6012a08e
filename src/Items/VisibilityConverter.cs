/*
 * Converts a bool to Visibility for bindings: true shows, false hides while keeping layout space,
 * and anything else shows. Converting back, only Visible gives true, other Visibility values give
 * false, and non-Visibility input gives true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace UISketch.Items
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            bool? val = value as bool?;
            if (val != null)
                return val.Value ? Visibility.Visible : Visibility.Hidden;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            Visibility? val = value as Visibility?;
            if (val != null)
                return (val.Value == Visibility.Visible);

            return true;
        }
    }
}
