using System.Collections.Generic;

namespace ScreenInStyle.Models.Settings {
    public class AutoColorModeConfig {
        public bool autoColorModeEnabled { get; set; }

        /// <summary>
        /// Colour mode id by application name.
        /// </summary>
        public Dictionary<string, uint> registeredApps { get; set; }
        public bool defaultColorModeEnabled { get; set; }
        public uint defaultColorMode { get; set; }

        public AutoColorModeConfig() {
            this.init();
        }

        public AutoColorModeConfig(AutoColorModeConfig setting) {
            this.init(setting);
        }

        public void init() {
            this.autoColorModeEnabled = false;
            this.registeredApps = new Dictionary<string, uint>();
            this.defaultColorModeEnabled = false;
            this.defaultColorMode = 0;
        }

        public void init(AutoColorModeConfig setting) {
            this.autoColorModeEnabled = setting.autoColorModeEnabled;
            this.registeredApps = new Dictionary<string, uint>(setting.registeredApps);
            this.defaultColorModeEnabled = setting.defaultColorModeEnabled;
            this.defaultColorMode = setting.defaultColorMode;
        }

        public AutoColorModeConfig getCopy() {
            return new AutoColorModeConfig(this);
        }
    }
}
