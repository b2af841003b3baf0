namespace ScreenInStyle.Models.Settings {
    public class MultiMonitorSyncConfig {
        public bool brightness { get; set; }
        public bool contrast { get; set; }
        public bool colorMode { get; set; }
        public bool colorTemperature { get; set; }
        public bool gamma { get; set; }
        public bool autoEcoViewSync { get; set; }

        public MultiMonitorSyncConfig() {
            this.init();
        }

        public MultiMonitorSyncConfig(MultiMonitorSyncConfig setting) {
            this.init(setting);
        }

        public void init() {
            this.brightness = false;
            this.contrast = false;
            this.colorMode = false;
            this.colorTemperature = false;
            this.gamma = false;
            this.autoEcoViewSync = false;
        }

        public void init(MultiMonitorSyncConfig setting) {
            this.brightness = setting.brightness;
            this.contrast = setting.contrast;
            this.colorMode = setting.colorMode;
            this.colorTemperature = setting.colorTemperature;
            this.gamma = setting.gamma;
            this.autoEcoViewSync = setting.autoEcoViewSync;
        }

        public MultiMonitorSyncConfig getCopy() {
            return new MultiMonitorSyncConfig(this);
        }
    }
}
