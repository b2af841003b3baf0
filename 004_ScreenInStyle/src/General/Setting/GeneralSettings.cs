/*
 * Holds the general options that are serialised to JSON under fixed property names, and lets
 * observers hear of changes through SettingChanged.
 */
namespace ScreenInStyle.General.Setting
{
    public class GeneralSettings : ScreenInStyle.AppSettings.IObservableSetting
    {
        public event EventHandler? SettingChanged;

        [Newtonsoft.Json.JsonProperty("AutomaticallyCheckForUpdates")]
        public bool AutomaticallyCheckForUpdates { get; set; } = true;

        [Newtonsoft.Json.JsonProperty("SkipMonitorInitialization")]
        public bool SkipMonitorInitialization { get; set; }

        [Newtonsoft.Json.JsonProperty("AllowUseCompatibilityMode")]
        public bool AllowUseCompatibilityMode { get; set; }

        /// <summary>
        /// Setters raise nothing on their own; callers invoke this once after changing properties.
        /// </summary>
        public void NotifyChange()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
