namespace ScreenInStyle.Models.Settings {
    public class ServerSettingsConfig {
        public bool serverConnectionEnabled { get; set; }
        public string serverAddress { get; set; }
        public CentrallyManagedFirmwareUpdateSettings centrallyManagedFirmwareUpdateSettings { get; set; }

        public ServerSettingsConfig() {
            this.init();
        }

        public ServerSettingsConfig(ServerSettingsConfig setting) {
            this.init(setting);
        }

        public void init() {
            this.serverConnectionEnabled = false;
            this.serverAddress = string.Empty;
            this.centrallyManagedFirmwareUpdateSettings = new CentrallyManagedFirmwareUpdateSettings();
        }

        public void init(ServerSettingsConfig setting) {
            this.serverConnectionEnabled = setting.serverConnectionEnabled;
            this.serverAddress = setting.serverAddress;
            this.centrallyManagedFirmwareUpdateSettings = new CentrallyManagedFirmwareUpdateSettings();
            this.centrallyManagedFirmwareUpdateSettings.Init(setting.centrallyManagedFirmwareUpdateSettings);
        }

        public ServerSettingsConfig getCopy() {
            return new ServerSettingsConfig(this);
        }
    }
}
