/*
 * Maps a boolean to a visibility, showing the element when the value is false and collapsing it
 * when the value is true.
 */
namespace UISketch.ItemManipulation
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    internal class TrueFalseVisibilityConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // A null or non-bool value counts as false, so the element shows.
            var boolValue = value as bool? ?? false;
            if ( !boolValue )
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // Converting back always yields false.
            return false;
        }

    }
}
