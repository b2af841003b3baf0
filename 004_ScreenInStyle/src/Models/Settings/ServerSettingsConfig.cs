namespace ScreenInStyle.Models.Settings {
    public class ServerSettingsConfig {
        public bool serverConnectionEnabled { get; set; }
        public string serverAddress { get; set; }
        // One instance for the program's life: AppController hands it to the firmware update controller,
        // so init copies values into it.
        public CentrallyManagedFirmwareUpdateSettings centrallyManagedFirmwareUpdateSettings { get; set; } = new CentrallyManagedFirmwareUpdateSettings();

        public ServerSettingsConfig() {
            this.init();
        }

        public ServerSettingsConfig(ServerSettingsConfig setting) {
            this.init(setting);
        }

        public void init() {
            this.serverConnectionEnabled = false;
            this.serverAddress = string.Empty;
            this.centrallyManagedFirmwareUpdateSettings.Init();
        }

        public void init(ServerSettingsConfig setting) {
            this.serverConnectionEnabled = setting.serverConnectionEnabled;
            this.serverAddress = setting.serverAddress;
            this.centrallyManagedFirmwareUpdateSettings.Init(setting.centrallyManagedFirmwareUpdateSettings);
        }

        public ServerSettingsConfig getCopy() {
            return new ServerSettingsConfig(this);
        }
    }
}
