/*
 * Flags read from menu_restrictions.json, one per menu, each stored under a DisableMenu key
 * instead of its property name. Any key missing from the file leaves its flag false.
 */
using Newtonsoft.Json;

namespace ScreenInStyle.AppSettings
{
    public class MenuRestrictions
    {
        [JsonProperty(PropertyName = "DisableMenuScreenLayout")]
        public bool Slicer { get; set; }
        [JsonProperty(PropertyName = "DisableMenuMyColorSetting")]
        public bool MyColor { get; set; }
        [JsonProperty(PropertyName = "DisableMenuHotkey")]
        public bool Hotkey { get; set; }
        [JsonProperty(PropertyName = "DisableMenuColorAdjustment")]
        public bool ColorAdjust { get; set; }
        [JsonProperty(PropertyName = "DisableMenuVolumeAndEcoView")]
        public bool VolumeAndEco { get; set; }
        [JsonProperty(PropertyName = "DisableMenuMultiMonitorSync")]
        public bool MultiMonitorSync { get; set; }
        [JsonProperty(PropertyName = "DisableMenuAutoColorMode")]
        public bool AutoColorMode { get; set; }


        /// <summary>
        /// Uses the JSON key names from the attributes, not the property names.
        /// </summary>
        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
