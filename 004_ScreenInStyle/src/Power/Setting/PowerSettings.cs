/*
 * Exposes the power-related options as an observable setting whose properties pass through to the
 * shared powerConfig object, so the class keeps no state of its own. The four boolean switches and
 * the three nullable timers are serialized under their JsonProperty names. Setting a property does
 * not notify anyone; callers change values and then call NotifyChange so that subscribers react.
 */
using Newtonsoft.Json;
using ScreenInStyle.Models.Settings;
using ScreenInStyleCommon.AppSettings;
using System;

namespace ScreenInStyle.Power.Setting
{
    public class PowerSettings : IObservableSetting
    {
        public event System.EventHandler? SettingChanged;

        [JsonProperty(PropertyName = "MonitorOffDesktopShortcut")]
        public bool MonitorOffDesktopShortcut
        {
            get { return App.appController.settingController.powerConfig.monitorOffDesktopShortcut; }
            set { App.appController.settingController.powerConfig.monitorOffDesktopShortcut = value; }
        }

        [JsonProperty(PropertyName = "EcoViewSenseSync")]
        public bool EcoViewSenseSync
        {
            get { return App.appController.settingController.powerConfig.ecoViewSenseSync; }
            set { App.appController.settingController.powerConfig.ecoViewSenseSync = value; }
        }

        [JsonProperty(PropertyName = "PowerButtonSync")]
        public bool PowerButtonSync
        {
            get { return App.appController.settingController.powerConfig.powerButtonSync; }
            set { App.appController.settingController.powerConfig.powerButtonSync = value; }
        }

        [JsonProperty(PropertyName = "LockAfterMonitorOff")]
        public bool LockAfterMonitorOff
        {
            get { return App.appController.settingController.powerConfig.lockAfterMonitorOff; }
            set { App.appController.settingController.powerConfig.lockAfterMonitorOff = value; }
        }

        /// <summary>
        /// The three timers are nullable ints and are passed on unchanged, null included; no range
        /// or unit is checked here.
        /// </summary>
        [JsonProperty(PropertyName = "MonitorOffTimer")]
        public int? MonitorOffTimer
        {
            get { return App.appController.settingController.powerConfig.monitorOffTimer; }
            set { App.appController.settingController.powerConfig.monitorOffTimer = value; }
        }

        [JsonProperty(PropertyName = "LockTimer")]
        public int? LockTimer
        {
            get { return App.appController.settingController.powerConfig.lockTimer; }
            set { App.appController.settingController.powerConfig.lockTimer = value; }
        }

        [JsonProperty(PropertyName = "SleepTimer")]
        public int? SleepTimer
        {
            get { return App.appController.settingController.powerConfig.sleepTimer; }
            set { App.appController.settingController.powerConfig.sleepTimer = value; }
        }

        /// <summary>
        /// Only raises this object's event; unlike the mouse pointer settings, nothing is forwarded
        /// to powerConfig.
        /// </summary>
        public void NotifyChange()
        {
            this.SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string? ToString()
        {
            // With Json.NET's default null handling, timers that are null appear in the output as
            // JSON null.
            return JsonConvert.SerializeObject(this);
        }
    }
}
