/*
 * Holds the centrally managed firmware update options: an on switch, a root URI, a check interval
 * and whether users may change them. Init either resets them to defaults or copies them from
 * another instance, and ShouldPersistAsNull reports the case where nothing differs from the
 * disabled, empty state.
 */
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Models.Settings {
    /// <summary>
    /// Settings for centrally managed firmware update.
    /// </summary>
    public class CentrallyManagedFirmwareUpdateSettings {
        private string _rootUri;

        public bool Enabled { get; set; }
        public string RootUri {
            get { return _rootUri; }
            // Null is stored as an empty string, so RootUri never returns null once the
            // constructor has run Init.
            set { _rootUri = value ?? string.Empty; }
        }
        public CheckInterval CheckInterval { get; set; }
        public bool AllowUserConfiguration { get; set; }

        public CentrallyManagedFirmwareUpdateSettings() {
            Init();
        }

        public void Init() {
            Enabled               = false;
            RootUri               = string.Empty;
            CheckInterval         = CheckInterval.Daily;
            AllowUserConfiguration = false;
        }

        /// <summary>
        /// setting must not be null, because every property is read from it.
        /// </summary>
        public void Init(CentrallyManagedFirmwareUpdateSettings setting) {
            Enabled               = setting.Enabled;
            RootUri               = setting.RootUri;
            CheckInterval         = setting.CheckInterval;
            AllowUserConfiguration = setting.AllowUserConfiguration;
        }

        /// <summary>
        /// Returns true when the settings are disabled, not user-configurable
        /// and have no root URI.
        /// </summary>
        public bool ShouldPersistAsNull() {
            // A RootUri of only spaces counts as empty here, and CheckInterval is not checked, so
            // a non-default interval alone still returns true.
            return !Enabled && !AllowUserConfiguration
                && string.IsNullOrWhiteSpace(RootUri);
        }
    }
}
