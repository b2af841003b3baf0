/*
 * Binds an enum value to a bool that is true when the value's text matches the converter
 * parameter, and writes that member back when the bool turns true.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ScreenInStyle.Views.Common
{
    [ValueConversion(typeof(Enum), typeof(bool))]
    public class EnumBoolConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return DependencyProperty.UnsetValue;
            }

            return (value.ToString() == parameter.ToString());
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A false value returns UnsetValue, so clearing the bool leaves the source unchanged;
            // only true writes the parsed parameter back.
            if (value == null || parameter == null || (bool)value == false)
            {
                return DependencyProperty.UnsetValue;
            }

            return Enum.Parse(targetType, parameter.ToString());
        }
    }
}
