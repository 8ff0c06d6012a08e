/*
 * Turns a PropertiesOrientation into a Visibility, so an element shows only when the bound
 * orientation equals the one named by the converter parameter. It also maps a Visibility back to
 * an orientation.
 */
namespace UISketch.ItemManipulation
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    internal class OrientationVisibilityConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // A null or non-orientation value counts as Above.
            var propertiesOrientation = value as PropertiesOrientation? ?? PropertiesOrientation.Above;
            // The parameter may be an enum value or a string. Any string other than
            // "PropertiesOrientation.Below", and a missing parameter, both leave Above.
            var requestedOrientation = parameter as PropertiesOrientation? ?? PropertiesOrientation.Above;
            var stringParam = parameter as string;
            if ( stringParam != null && stringParam == "PropertiesOrientation.Below" )
            {
                requestedOrientation = PropertiesOrientation.Below;
            }

            if ( propertiesOrientation == requestedOrientation )
            {
                return Visibility.Visible;
            }
            // Hidden rather than Collapsed keeps the element's layout space when the orientations
            // differ.
            return Visibility.Hidden;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            var stringParam = parameter as string;
            if ( stringParam != null )
            {
                if ( stringParam == "PropertiesOrientation.Below" )
                {
                    parameter = PropertiesOrientation.Below;
                }
                else
                {
                    parameter = PropertiesOrientation.Above;
                }
            }

            // Visible returns the normalized parameter as it is, so a null parameter gives null.
            // Any other visibility gives the opposite orientation: parameter
            // "PropertiesOrientation.Below" with Hidden gives Above.
            if ( object.Equals( value, Visibility.Visible ) )
            {
                return parameter;
            }

            var opposite = parameter as PropertiesOrientation? ?? PropertiesOrientation.Above;
            return opposite == PropertiesOrientation.Above ? PropertiesOrientation.Below : PropertiesOrientation.Above;
        }
    }
}
