/*
 * Exposes the circadian settings as a JSON-serializable observable object that keeps no state of
 * its own. Each property reads and writes the matching field of the shared circadianConfig held by
 * App.appController.settingController, so every instance sees the same values. Assigning a
 * property does not raise SettingChanged; callers change values and then call NotifyChange
 * themselves.
 */
using Newtonsoft.Json;
using ScreenInStyle.Models.Settings;
using ScreenInStyleCommon.AppSettings;
using System;

namespace ScreenInStyle.Circadian.Setting
{
    public class CircadianSettings : IObservableSetting
    {
        /// <summary>
        /// Raised only by NotifyChange, never by the property setters.
        /// </summary>
        public event EventHandler? SettingChanged;

        [JsonProperty(PropertyName = "CircadianEnabled")]
        public bool CircadianEnabled
        {
            get { return App.appController.settingController.circadianConfig.circadianEnabled; }
            set { App.appController.settingController.circadianConfig.circadianEnabled = value; }
        }

        /// <summary>
        /// The time is kept as a string and passed through unparsed, so any format check happens
        /// wherever circadianConfig is consumed.
        /// </summary>
        [JsonProperty(PropertyName = "MaxTime")]
        public string MaxTime
        {
            get { return App.appController.settingController.circadianConfig.maxTime; }
            set { App.appController.settingController.circadianConfig.maxTime = value; }
        }

        [JsonProperty(PropertyName = "MaxColorTemperature")]
        public uint MaxColorTemperature
        {
            get { return App.appController.settingController.circadianConfig.maxColorTemperature; }
            set { App.appController.settingController.circadianConfig.maxColorTemperature = value; }
        }

        [JsonProperty(PropertyName = "MinTime")]
        public string MinTime
        {
            get { return App.appController.settingController.circadianConfig.minTime; }
            set { App.appController.settingController.circadianConfig.minTime = value; }
        }

        [JsonProperty(PropertyName = "MinColorTemperature")]
        public uint MinColorTemperature
        {
            get { return App.appController.settingController.circadianConfig.minColorTemperature; }
            set { App.appController.settingController.circadianConfig.minColorTemperature = value; }
        }

        public void NotifyChange()
        {
            this.SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Serializes through the getters under the JsonProperty names, so the text reflects the
        /// shared config at the moment of the call.
        /// </summary>
        public override string? ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
