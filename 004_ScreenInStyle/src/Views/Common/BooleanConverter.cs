/*
 * Generic WPF converter that maps a bool to one of two values of type T and back; subclasses fix
 * the pair through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace ScreenInStyle.Views.Common
{
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }

        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value が true の場合、trueValue パラメータを返す。
            return (value is bool && (bool)value) ? True : False;
        }

        /// <summary>
        /// Returns true only when the incoming value is a T equal to True; any other value,
        /// including False or null, converts back to false.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is T && EqualityComparer<T>.Default.Equals((T)value, True));
        }
    }
}
