namespace ScreenInStyle.Models.Settings {
    public class PowerConfig {
        public bool powerButtonSync { get; set; }
        public bool monitorOffDesktopShortcut { get; set; }
        public bool ecoViewSenseSync { get; set; }
        public bool lockAfterMonitorOff { get; set; }

        /// <summary>
        /// Minutes; null when the timer is off.
        /// </summary>
        public int? monitorOffTimer { get; set; }
        public int? lockTimer { get; set; }
        public int? sleepTimer { get; set; }

        public PowerConfig() {
            this.init();
        }

        public PowerConfig(PowerConfig setting) {
            this.init(setting);
        }

        public void init() {
            this.powerButtonSync = false;
            this.monitorOffDesktopShortcut = false;
            this.ecoViewSenseSync = false;
            this.lockAfterMonitorOff = false;
            this.monitorOffTimer = null;
            this.lockTimer = null;
            this.sleepTimer = null;
        }

        public void init(PowerConfig setting) {
            this.powerButtonSync = setting.powerButtonSync;
            this.monitorOffDesktopShortcut = setting.monitorOffDesktopShortcut;
            this.ecoViewSenseSync = setting.ecoViewSenseSync;
            this.lockAfterMonitorOff = setting.lockAfterMonitorOff;
            this.monitorOffTimer = setting.monitorOffTimer;
            this.lockTimer = setting.lockTimer;
            this.sleepTimer = setting.sleepTimer;
        }

        public PowerConfig getCopy() {
            return new PowerConfig(this);
        }

        /// <summary>
        /// Power-button sync and EcoView Sense sync need the monitors' compatibility mode.
        /// </summary>
        public bool IsUseCompatibilityMode() {
            return this.powerButtonSync || this.ecoViewSenseSync;
        }
    }
}
