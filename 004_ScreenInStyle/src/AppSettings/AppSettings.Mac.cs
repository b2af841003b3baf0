using Newtonsoft.Json;
using ScreenInStyle.AutoColorMode.Setting;
using ScreenInStyle.General.Setting;
using ScreenInStyle.Hotkey.Setting;
using ScreenInStyle.MultiMonitorSync.Setting;
using ScreenInStyle.MyColor.Setting;
using ScreenInStyle.Slicer.Setting;

namespace ScreenInStyle.AppSettings
{
    /// <summary>
    /// settings.json のルート
    /// </summary>
    public class AppSettings
    {
        [JsonProperty("General")]
        public GeneralSettings General { get; init; } = new();

        [JsonProperty("Hotkey")]
        public HotkeySettings Hotkey { get; init; } = new();

        [JsonProperty("MyColor")]
        public MyColorSettings MyColor { get; init; } = new();

        [JsonProperty("MultiMonitorSync")]
        public MultiMonitorSyncSettings MultiMonitorSync { get; init; } = new();

        [JsonProperty("Slicer")]
        public SlicerSettings Slicer { get; init; } = new();

        [JsonProperty("AutoColorMode")]
        public AutoColorModeSettings AutoColorMode { get; init; } = new();
    }
}
