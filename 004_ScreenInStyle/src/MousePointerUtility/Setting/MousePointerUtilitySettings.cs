/*
 * Exposes the mouse pointer utility switches as an observable setting whose properties pass
 * straight through to the shared mpuConfig object. The class keeps no state, so a write is seen at
 * once by every reader of mpuConfig. Change notification is explicit: callers set values and then
 * call NotifyChange.
 */
using Newtonsoft.Json;
using ScreenInStyleCommon.AppSettings;
using System;

namespace ScreenInStyle.MousePointerUtility.Setting
{
    public class MousePointerUtilitySettings : IObservableSetting
    {
        public event System.EventHandler? SettingChanged;

        [JsonProperty(PropertyName = "WarpEnabled")]
        public bool WarpEnabled
        {
            get { return App.appController.settingController.mpuConfig.WarpEnabled; }
            set { App.appController.settingController.mpuConfig.WarpEnabled = value; }
        }

        [JsonProperty(PropertyName = "SmoothEnabled")]
        public bool SmoothEnabled
        {
            get { return App.appController.settingController.mpuConfig.SmoothEnabled; }
            set { App.appController.settingController.mpuConfig.SmoothEnabled = value; }
        }

        [JsonProperty(PropertyName = "PositionIndicatorEnabled")]
        public bool PositionIndicatorEnabled
        {
            get { return App.appController.settingController.mpuConfig.PositionIndicatorEnabled; }
            set { App.appController.settingController.mpuConfig.PositionIndicatorEnabled = value; }
        }

        /// <summary>
        /// Raises this object's event first and then forwards to mpuConfig.NotifyChange. That way
        /// subscribers on both objects hear of one change, and this class's subscribers run before
        /// the config's own.
        /// </summary>
        public void NotifyChange()
        {
            this.SettingChanged?.Invoke(this, EventArgs.Empty);
            App.appController.settingController.mpuConfig.NotifyChange();
        }

        public override string? ToString()
        {
            // Output uses the JsonProperty names and the current values of the three switches.
            return JsonConvert.SerializeObject(this);
        }
    }
}
