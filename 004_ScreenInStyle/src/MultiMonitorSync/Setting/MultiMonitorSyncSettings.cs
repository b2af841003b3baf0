/*
 * Presents the per-feature multi-monitor sync switches as an observable setting, stored in the
 * shared multiMonitorSyncConfig. The public names carry a Sync prefix while the backing fields do
 * not, and SyncAutoEcoView maps to autoEcoViewSync. IsSyncEnabled is derived from the six switches
 * and is left out of serialization. MyColorMonitorProvider reads SyncAutoEcoView to choose how
 * monitors are ordered. The event fires only when NotifyChange is called.
 */
using Newtonsoft.Json;
using ScreenInStyleCommon.AppSettings;
using System;

namespace ScreenInStyle.MultiMonitorSync.Setting
{
    public class MultiMonitorSyncSettings : IObservableSetting
    {
        public event EventHandler? SettingChanged;

        [JsonProperty(PropertyName = "SyncColorMode")]
        public bool SyncColorMode
        {
            get { return App.appController.settingController.multiMonitorSyncConfig.colorMode; }
            set { App.appController.settingController.multiMonitorSyncConfig.colorMode = value; }
        }

        [JsonProperty(PropertyName = "SyncBrightness")]
        public bool SyncBrightness
        {
            get { return App.appController.settingController.multiMonitorSyncConfig.brightness; }
            set { App.appController.settingController.multiMonitorSyncConfig.brightness = value; }
        }

        [JsonProperty(PropertyName = "SyncContrast")]
        public bool SyncContrast
        {
            get { return App.appController.settingController.multiMonitorSyncConfig.contrast; }
            set { App.appController.settingController.multiMonitorSyncConfig.contrast = value; }
        }

        [JsonProperty(PropertyName = "SyncColorTemperature")]
        public bool SyncColorTemperature
        {
            get { return App.appController.settingController.multiMonitorSyncConfig.colorTemperature; }
            set { App.appController.settingController.multiMonitorSyncConfig.colorTemperature = value; }
        }

        [JsonProperty(PropertyName = "SyncGamma")]
        public bool SyncGamma
        {
            get { return App.appController.settingController.multiMonitorSyncConfig.gamma; }
            set { App.appController.settingController.multiMonitorSyncConfig.gamma = value; }
        }

        /// <summary>
        /// When true, MyColorMonitorProvider.GetSortedMonitors returns the controller's AutoEcoView
        /// priority order instead of its product and serial ordering.
        /// </summary>
        [JsonProperty(PropertyName = "SyncAutoEcoView")]
        public bool SyncAutoEcoView
        {
            get { return App.appController.settingController.multiMonitorSyncConfig.autoEcoViewSync; }
            set { App.appController.settingController.multiMonitorSyncConfig.autoEcoViewSync = value; }
        }

        /// <summary>
        /// JsonIgnore keeps this derived value out of ToString output, so only the six stored
        /// switches are written.
        /// </summary>
        [JsonIgnore]
        public bool IsSyncEnabled
        {
            // True if any one switch is on. For example, all false except SyncGamma gives true,
            // and all six false gives false. It is recomputed on every read, so it never goes
            // stale.
            get => SyncColorMode || SyncBrightness || SyncContrast || SyncColorTemperature || SyncGamma || SyncAutoEcoView;
        }

        /// <summary>
        /// Nothing here calls this; a caller must call it after changing switches so that
        /// subscribers react.
        /// </summary>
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
