/*
 * Converts a boolean to a marker string for WPF binding: true shows nothing and false shows an
 * asterisk. Reading back maps an empty string to true, an asterisk to false and any other string
 * to null.
 */
using System;
using System.Windows.Data;

namespace Microscopic_Traffic_Simulator.Converters
{
    class FromBoolToStar : IValueConverter
    {
        public object Convert(
            object value
            , Type targetType
            , object parameter
            , System.Globalization.CultureInfo culture
            )
        {
            return (bool)value
                       ? string.Empty
                       : "*";
        }

        public object ConvertBack(
            object value
            , Type targetType
            , object parameter
            , System.Globalization.CultureInfo culture
            )
        {
            if ((string)value == string.Empty)
                return true;
            return (string)value == "*" ? false : (object)null;
        }
    }
}
