/*
 * Keeps six boolean options covering monitor initialization, power syncing, hiding monitors
 * without EDID, update checks and compatibility mode. The constructors and init either reset the
 * options to defaults or copy them from another instance. getCopy builds a separate instance
 * through the copy constructor.
 */
namespace ScreenInStyle.Models.Settings {
    public class OtherConfig {
        private bool _skipMonitorInitialization;
        public bool skipMonitorInitialization {
            get { return this._skipMonitorInitialization; }
            set { this._skipMonitorInitialization = value; }
        }

        private bool _powerButtonSyncSignalOff;
        public bool powerButtonSyncSignalOff {
            get { return this._powerButtonSyncSignalOff; }
            set { this._powerButtonSyncSignalOff = value; }
        }

        private bool _powerStateNotificationSync;
        public bool powerStateNotificationSync {
            get { return this._powerStateNotificationSync; }
            set { this._powerStateNotificationSync = value; }
        }

        public bool hideNoEdidMonitors { get; set; }

        /// <summary>
        /// The initializer and init() both set this to true, so update checking is on by default
        /// while every other option starts false.
        /// </summary>
        public bool automaticallyCheckForUpdates { get; set; } = true;
        public bool allowUseCompatibilityMode { get; set; }

        public OtherConfig() {
            this.init();
        }

        public OtherConfig(OtherConfig setting) {
            this.init(setting);
        }

        public void init() {
            this.skipMonitorInitialization = false;
            this.powerButtonSyncSignalOff = false;
            this.powerStateNotificationSync = false;
            this.hideNoEdidMonitors = false;
            this.automaticallyCheckForUpdates = true;
            this.allowUseCompatibilityMode = false;
        }

        /// <summary>
        /// setting must not be null. The same six properties must stay listed both here and in
        /// init() for copies and resets to be complete.
        /// </summary>
        public void init(OtherConfig setting) {
            this.skipMonitorInitialization = setting.skipMonitorInitialization;
            this.powerButtonSyncSignalOff = setting.powerButtonSyncSignalOff;
            this.powerStateNotificationSync = setting.powerStateNotificationSync;
            this.hideNoEdidMonitors = setting.hideNoEdidMonitors;
            this.automaticallyCheckForUpdates = setting.automaticallyCheckForUpdates;
            this.allowUseCompatibilityMode = setting.allowUseCompatibilityMode;
            
        }

        public OtherConfig getCopy() {
            return new OtherConfig(this);
        }
    }
}
