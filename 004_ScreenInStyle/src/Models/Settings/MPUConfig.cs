using System;

namespace ScreenInStyle.Models.Settings {
    /// <summary>
    /// Mouse pointer utility switches. ConfigurationChanged tells the running utility to re-read them.
    /// </summary>
    public class MPUConfig {
        public event EventHandler ConfigurationChanged;

        private (bool, bool, bool)? _announced;

        public bool WarpEnabled { get; set; }
        public bool SmoothEnabled { get; set; }
        public bool PositionIndicatorEnabled { get; set; }

        /// <summary>
        /// With no argument, every switch is reset to off.
        /// </summary>
        public void init(MPUConfig config = null) {
            // A reset (no argument) is followed by the values read, so only the latter are announced,
            // and only when they differ from the values last announced.
            bool isReset = config == null;
            if (isReset) {
                config = new MPUConfig();
            }
            this.WarpEnabled = config.WarpEnabled;
            this.SmoothEnabled = config.SmoothEnabled;
            this.PositionIndicatorEnabled = config.PositionIndicatorEnabled;
            if (!isReset && (this.WarpEnabled, this.SmoothEnabled, this.PositionIndicatorEnabled) != _announced) {
                this.NotifyChange();
            }
        }

        public void NotifyChange() {
            _announced = (this.WarpEnabled, this.SmoothEnabled, this.PositionIndicatorEnabled);
            this.ConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
