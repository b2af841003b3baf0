/*
 * Exposes the server connection options as an observable setting that passes through to the shared
 * serverSettingsConfig. The connection switch and the nullable address are serialized. The
 * firmware update settings are read-only and marked JsonIgnore, so they are reached only through
 * that property and never appear in ToString output.
 */
using Newtonsoft.Json;
using ScreenInStyle.Models.Settings;
using ScreenInStyleCommon.AppSettings;
using System;

namespace ScreenInStyle.ServerSettings.Setting
{
    public class ServerSettingsSettings : IObservableSetting
    {
        public event EventHandler? SettingChanged;

        [JsonProperty(PropertyName = "ServerConnectionEnabled")]
        public bool ServerConnectionEnabled 
        {
            get { return App.appController.settingController.serverSettingsConfig.serverConnectionEnabled; }
            set { App.appController.settingController.serverSettingsConfig.serverConnectionEnabled = value; }
        }

        [JsonProperty(PropertyName = "ServerAddress")]
        public string? ServerAddress 
        {
            get { return App.appController.settingController.serverSettingsConfig.serverAddress; }
            set { App.appController.settingController.serverSettingsConfig.serverAddress = value; }
        }

        /// <summary>
        /// There is no setter, so changes must be made on the returned object itself.
        /// </summary>
        [JsonIgnore]
        public CentrallyManagedFirmwareUpdateSettings CentrallyManagedFirmwareUpdateSettings
        {
            get { return App.appController.settingController.serverSettingsConfig.centrallyManagedFirmwareUpdateSettings; }
        }

        /// <summary>
        /// Raises only this object's event; setter calls do not trigger it.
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
