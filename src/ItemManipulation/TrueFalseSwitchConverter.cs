/*
 * Picks between two bound values by a boolean: a true first value returns the second value, and
 * anything else returns the third. Converting back yields no values.
 */
namespace UISketch.ItemManipulation
{
    using System;
    using System.Windows.Data;

    internal class TrueFalseSwitchConverter : IMultiValueConverter
    {
        public object Convert( object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // A null or non-bool first value counts as false. At least three values are required.
            var condition = values[0] as bool? ?? false;
            if ( condition )
            {
                return values[1];
            }
            else
            {
                return values[2];
            }
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture )
        {
            return new object[0];
        }

    }
}
