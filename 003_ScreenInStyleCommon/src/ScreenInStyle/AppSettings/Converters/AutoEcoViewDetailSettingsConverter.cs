/*
 * Maps AutoEcoViewDetailSettings to its concrete classes through a "$type" field whose values "1"
 * and "2" match the numbers of AutoEcoViewType; the base converter reads that field to choose the
 * class and puts it first when writing.
 */
using System;
using ScreenInStyleCommon.AppSettings.Converters;
using ScreenInStyleCommon.MonitorManagement;

namespace ScreenInStyle.AppSettings.Converters;

/// <summary>
/// Converter for <see cref="AutoEcoViewDetailSettings"/> implementations.
/// </summary>
public class AutoEcoViewDetailSettingsConverter : TypedInterfaceConverter
{
    protected override string TypeKey => "$type";

    /// <summary>
    /// CanConvert tests for this exact type, so the concrete classes never match and deserializing
    /// or serializing them does not re-enter this converter.
    /// </summary>
    protected override Type[] ConversionTypes => new[] { typeof(AutoEcoViewDetailSettings) };

    /// <summary>
    /// Any other identifier gives null, and the base ReadJson then throws "Unknown type".
    /// </summary>
    protected override Type? GetType(string identifier) =>
        identifier switch
        {
            "1" => typeof(AutoEcoViewDetail3Point),
            "2" => typeof(AutoEcoViewDetailVer2),
            _ => null,
        };

    /// <summary>
    /// Other objects are written as "Unknown", which GetType maps to null.
    /// </summary>
    protected override string GetIdentifier(object obj) =>
        obj switch
        {
            AutoEcoViewDetail3Point => "1",
            AutoEcoViewDetailVer2 => "2",
            _ => "Unknown",
        };
}
