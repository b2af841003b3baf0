/*
 * Reads and writes AutoEcoViewDetailSettings values as objects tagged with a "$type" key of "1" or
 * "2", which picks the concrete class through TypedInterfaceConverter. Writing any other type
 * stores "Unknown" instead of throwing.
 */
using System;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.AppSettings.Converters
{
    public class AutoEcoViewDetailSettingsConverter : TypedInterfaceConverter
    {
        protected override string TypeKey => "$type";
        protected override Type[] ConversionTypes => new[] { typeof(AutoEcoViewDetailSettings) };

        protected override Type? GetType(string identifier) => identifier switch
        {
            "1" => typeof(AutoEcoViewDetail3Point),
            "2" => typeof(AutoEcoViewDetailVer2),
            _ => null
        };

        protected override string GetIdentifier(object obj) => obj switch
        {
            AutoEcoViewDetail3Point _ => "1",
            AutoEcoViewDetailVer2 _ => "2",
            _ => "Unknown"
        };
    }
}
