/*
 * Turns equality of two bound values into a Visibility, so an element shows only when the values
 * match.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace UISketch.Controls.QuickPageChooser
{
    /// <summary>
    /// Convert being the same to a visibility
    /// </summary>
    internal class SameIsVisibleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two values gives Hidden, and any extra values are ignored. Because static
            // Equals is used, two nulls count as equal and give Visible.
            if (values.Length < 2) { return Visibility.Hidden; }
            return Equals(values[0], values[1]) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// The conversion is one-way, so converting back yields no values.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { };
        }
    }
}
