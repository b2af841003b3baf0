using Newtonsoft.Json;
using ScreenInStyle.AppSettings;

namespace ScreenInStyle.MultiMonitorSync.Setting
{
    /// <summary>
    /// マルチモニター同期の設定 (Mac)。値は settings.json に保存される。
    /// </summary>
    public class MultiMonitorSyncSettings : IObservableSetting
    {
        public event EventHandler? SettingChanged;

        [JsonProperty(PropertyName = "SyncColorMode")]
        public bool SyncColorMode { get; set; }

        [JsonProperty(PropertyName = "SyncBrightness")]
        public bool SyncBrightness { get; set; }

        [JsonProperty(PropertyName = "SyncContrast")]
        public bool SyncContrast { get; set; }

        [JsonProperty(PropertyName = "SyncColorTemperature")]
        public bool SyncColorTemperature { get; set; }

        [JsonProperty(PropertyName = "SyncGamma")]
        public bool SyncGamma { get; set; }

        [JsonProperty(PropertyName = "SyncAutoEcoView")]
        public bool SyncAutoEcoView { get; set; }

        [JsonIgnore]
        public bool IsSyncEnabled
        {
            get => SyncColorMode || SyncBrightness || SyncContrast || SyncColorTemperature || SyncGamma || SyncAutoEcoView;
        }

        public void NotifyChange()
        {
            this.SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string? ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
