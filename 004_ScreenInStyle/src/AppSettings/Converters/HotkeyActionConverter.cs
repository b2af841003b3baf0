/*
 * Reads and writes IHotkeyAction values as JSON objects tagged with a "$type" key that names the
 * action kind, so reading can create the matching concrete class through TypedInterfaceConverter.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using ScreenInStyle.Hotkey;

namespace ScreenInStyle.AppSettings.Converters
{
    public class HotkeyActionConverter : TypedInterfaceConverter
    {
        protected override string TypeKey => "$type";
        protected override Type[] ConversionTypes => new Type[] { typeof(IHotkeyAction) };


        protected override Type? GetType(string identifier) => identifier switch
        {
            "ColorMode" => typeof(HotkeyActionColorMode),
            "InputPort" => typeof(HotkeyActionInputPort),
            "WindowLayout" => typeof(HotkeyActionMultiWindowLayout),
            _ => null
        };

        /// <summary>
        /// These strings must stay identical to those in GetType, or stored hotkeys stop loading.
        /// An action class outside the three throws on write.
        /// </summary>
        protected override string GetIdentifier(object obj) => obj switch
        {
            HotkeyActionColorMode _ => "ColorMode",
            HotkeyActionInputPort _ => "InputPort",
            HotkeyActionMultiWindowLayout _ => "WindowLayout",
            _ => throw new NotSupportedException("Not supported class."),
        };
    }
}
