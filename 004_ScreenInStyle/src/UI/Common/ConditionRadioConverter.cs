/*
 * Translates between a Condition value and an OnOffRadioValue in both directions, so an on/off
 * radio control can be bound to a Condition.
 */
using Microsoft.Maui.Controls;
using System.Runtime.InteropServices;
using ScreenInStyle.UI.Components;
using ScreenInStyle.MonitorManagement;
using System;

namespace ScreenInStyle.UI.Common
{
    public class ConditionRadioConverter : IValueConverter
    {
        /// <summary>
        /// Only the On and Off conditions map to a radio choice; any other Condition value or
        /// non-Condition input becomes None.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value is Condition ? (Condition)value switch
            {
                Condition.Off => OnOffRadioValue.Off,
                Condition.On => OnOffRadioValue.On,
                _ => OnOffRadioValue.None,
            } : OnOffRadioValue.None;


        /// <summary>
        /// Returns null for None, any other radio value or non-radio input, so only an explicit On
        /// or Off choice yields a Condition.
        /// </summary>
        public object? ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value is OnOffRadioValue ? (OnOffRadioValue)value switch
            {
                OnOffRadioValue.Off => Condition.Off,
                OnOffRadioValue.On => Condition.On,
                _ => null,
            } : null;
    }
}
