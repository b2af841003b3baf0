/*
 * Holds the server settings page state, binding a server address, a connection switch and
 * centrally managed firmware update options to the page. The constructor loads stored settings
 * through the same property setters the user edits with, so loaded values get the same filtering.
 * Test and import commands clear the four info panel flags first, then set at most one. Ok writes
 * fields back into the shared settings object, stores it, notifies listeners and returns to the
 * main page.
 */
namespace ScreenInStyle.UI.Contents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using log4net;
    using ScreenInStyle.AppSettings;
    using ScreenInStyle.Controllers;
    using ScreenInStyle.ServerSettings.Setting;
    using ScreenInStyle.ViewModels.Shim;
    using ScreenInStyleCommon.FirmwareUpdate;
    using ScreenInStyleCommon.Resources.Strings;
    using ScreenInStyleCommon.UI;

    public partial class ServerSettingsPageViewModel : DisposableObservableObject
    {
        /// <summary>
        /// Computed from two observable fields, so it raises no change itself; the two partial
        /// change hooks at the end of the class raise it whenever either input changes.
        /// </summary>
        public bool FirmwareUpdateControlsEnabled => this.FirmwareUpdateEditable && this.FirmwareUpdateEnabled;
        /// <summary>
        /// Filled once in the constructor with three entries, None, Daily and Weekly, each paired
        /// with its localized label for the picker.
        /// </summary>
        public IReadOnlyList<KeyValuePair<CheckInterval, string>> FirmwareUpdateCheckIntervalOptions { get; }

        private readonly IAppSettingsService app_settings_service_;
        private readonly INavigationService navigation_;
        private readonly ServerSettingsController controller_;
        private readonly IFirmwareUpdateService firmware_update_service_;
        private static readonly ILog logger_ = ScreenInStyle.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Flags that show the result panels; ResetInfoPanels clears all four before each test,
        /// import or reset.
        /// </summary>
        [ObservableProperty] public bool connectionFileError;
        [ObservableProperty] public bool connectionSuccess;
        [ObservableProperty] public bool serverNotFound;
        [ObservableProperty] public bool connectionError;

        [ObservableProperty] public bool serverConnectionEnabled;

        [ObservableProperty] public bool firmwareUpdateVisible;
        [ObservableProperty] public bool firmwareUpdateEnabled;
        [ObservableProperty] public bool firmwareUpdateEditable;
        [ObservableProperty] public CheckInterval firmwareUpdateCheckInterval;
        /// <summary>
        /// "--" is the placeholder when the firmware service reports no check; RefreshLastCheckedAt
        /// uses the same text.
        /// </summary>
        [ObservableProperty] public string firmwareLastCheckedAt = "--";
        private string _firmwareServerAddress = string.Empty;
        /// <summary>
        /// Null becomes an empty string and any other value passes through
        /// NormalizeFirmwareAddressInput, so the field is never null and Ok can call Trim on it.
        /// </summary>
        public string FirmwareServerAddress
        {
            get => _firmwareServerAddress;
            set
            {
                if (value == null)
                {
                    this.SetProperty(ref this._firmwareServerAddress, string.Empty, nameof(FirmwareServerAddress));
                }
                else
                {
                    this.SetProperty(
                        ref this._firmwareServerAddress,
                        NormalizeFirmwareAddressInput(value),
                        nameof(FirmwareServerAddress));
                }
            }
        }

        private string _serverAddress = string.Empty;
        public string ServerAddress
        {
            get => _serverAddress;
            set
            {
                if (value == null)
                {
                    this.SetProperty(ref this._serverAddress, string.Empty, nameof(ServerAddress));
                }
                else
                {
                    // Removes every character outside the listed set, for example "my server:80"
                    // becomes "myserver:80" and "host?x=1" becomes "hostx1".
                    var input_ = System.Text.RegularExpressions.Regex.Replace(value, @"[^A-Za-z0-9-.~:@!$&'()/]", "");
                    // Applied after filtering, so a 250-character input keeps only its first 200
                    // allowed characters.
                    if (input_.Length > 200)
                    {
                        input_ = input_.Substring(0, 200);
                    }
                    this.SetProperty(ref this._serverAddress, input_, nameof(ServerAddress));
                }
            }
        }

        public ServerSettingsPageViewModel(
            IAppSettingsService app_settings_service,
            INavigationService navigation,
            ServerSettingsController serverSettingsController,
            IFirmwareUpdateService firmwareUpdateService)
        {
            this.app_settings_service_ = app_settings_service;
            this.navigation_ = navigation;
            this.controller_ = serverSettingsController;
            this.firmware_update_service_ = firmwareUpdateService;
            this.FirmwareUpdateCheckIntervalOptions = new List<KeyValuePair<CheckInterval, string>>
            {
                new KeyValuePair<CheckInterval, string>(CheckInterval.None, AppStrings.firmwareCheckIntervalNone),
                new KeyValuePair<CheckInterval, string>(CheckInterval.Daily, AppStrings.firmwareCheckIntervalDaily),
                new KeyValuePair<CheckInterval, string>(CheckInterval.Weekly, AppStrings.firmwareCheckIntervalWeekly)
            };

            // Reads the shared ServerSettings object; Ok later writes to this same object before
            // storing it.
            ServerSettingsSettings settings = this.app_settings_service_.Settings.ServerSettings;
            this.ApplySettings(settings);
        }

        private void ApplySettings(ServerSettingsSettings settings)
        {
            this.ServerConnectionEnabled = settings.ServerConnectionEnabled;
            this.ServerAddress = settings.ServerAddress;

            var firmware_settings = settings.CentrallyManagedFirmwareUpdateSettings;
            // The section shows if any of the three flags holds; it is hidden only when updates
            // are off, RootUri is blank or whitespace, and user configuration is not allowed.
            this.FirmwareUpdateVisible = firmware_settings.Enabled ||
                                         !String.IsNullOrWhiteSpace(firmware_settings.RootUri) ||
                                         firmware_settings.AllowUserConfiguration;
            this.FirmwareUpdateEnabled = firmware_settings.Enabled;
            this.FirmwareUpdateEditable = firmware_settings.AllowUserConfiguration;
            // A null RootUri arrives here as null and the setter stores it as an empty string.
            this.FirmwareServerAddress = firmware_settings.RootUri;
            this.FirmwareUpdateCheckInterval = firmware_settings.CheckInterval;
            this.RefreshLastCheckedAt();
        }

        private void RefreshLastCheckedAt()
        {
            // The service returns a UTC time or null; a value is converted to local time and
            // formatted with the general "G" pattern in the current culture.
            DateTime? latest_check = this.firmware_update_service_.GetLatestCheckAtUtc();
            this.FirmwareLastCheckedAt = latest_check.HasValue
                ? latest_check.Value.ToLocalTime().ToString("G", System.Globalization.CultureInfo.CurrentCulture)
                : "--";
        }

        [RelayCommand]
        private async Task TestConnection()
        {
            // Cleared before the await so an earlier result is not shown while the new test runs.
            ResetInfoPanels();

            var test_result = await this.controller_.testConnection(this.ServerAddress);
            switch (test_result)
            {
                case ServerSettingsController.ConnectionTestResult.Success:
                    this.ConnectionSuccess = true;
                    break;
                case ServerSettingsController.ConnectionTestResult.ServerNotFound:
                    this.ServerNotFound = true;
                    break;
                case ServerSettingsController.ConnectionTestResult.ConnectionError:
                    this.ConnectionError = true;
                    break;
                // An empty address or any unlisted result leaves every panel cleared, so no
                // message appears.
                case ServerSettingsController.ConnectionTestResult.EmptyServerAddress:
                default:
                    break;
            }
        }

        [RelayCommand]
        private void ImportConnectionFile()
        {
            ResetInfoPanels();

            // Opens on the desktop folder and lists only .json files; a cancelled dialog changes
            // nothing.
            var input = new System.Windows.Forms.OpenFileDialog();
            input.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            input.Filter = "JSON Files (.json)|*.json";
            if (input.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Models.Connection connectionFileData = Models.Connection.deserialize(input.FileName);
                // A failed read (null) or an empty address sets ConnectionFileError; otherwise the
                // address still passes through the ServerAddress filter.
                if (connectionFileData != null && connectionFileData.serverAddress != String.Empty)
                {
                    this.ServerConnectionEnabled = connectionFileData.serverConnectionEnabled;
                    this.ServerAddress = connectionFileData.serverAddress;
                }
                else
                {
                    this.ConnectionFileError = true;
                }
            }
        }

        [RelayCommand]
        private void Reset()
        {
            this.ResetInfoPanels();
            this.ServerConnectionEnabled = false;
            this.ServerAddress = string.Empty;
            // Firmware fields are reset only when the user may edit them, and the interval returns
            // to Daily rather than None.
            if (this.FirmwareUpdateEditable)
            {
                this.FirmwareUpdateEnabled = false;
                this.FirmwareServerAddress = string.Empty;
                this.FirmwareUpdateCheckInterval = CheckInterval.Daily;
            }
            this.RefreshLastCheckedAt();
        }

        [RelayCommand]
        private async Task CheckFirmwareNow()
        {
            await this.firmware_update_service_.RequestCheck();
            this.RefreshLastCheckedAt();
        }

        [RelayCommand]
        private async Task Ok()
        {
            logger_.Debug("Click");

            //deal with ServerSettings according to values in the field
            if (string.IsNullOrWhiteSpace(this.ServerAddress))
            {
                // A blank or whitespace-only address is cleared and forces the connection off, so
                // the switch is never saved on with no address.
                this.ServerAddress = string.Empty;
                this.ServerConnectionEnabled = false;
            }
            ServerSettingsSettings settings = this.app_settings_service_.Settings.ServerSettings;
            settings.ServerConnectionEnabled = this.ServerConnectionEnabled;
            settings.ServerAddress = this.ServerAddress.Trim();

            // When not editable, the stored firmware settings stay as they were even if the page
            // fields differ.
            if (this.FirmwareUpdateEditable)
            {
                settings.CentrallyManagedFirmwareUpdateSettings.Enabled = this.FirmwareUpdateEnabled;
                settings.CentrallyManagedFirmwareUpdateSettings.RootUri = this.FirmwareServerAddress.Trim();
                settings.CentrallyManagedFirmwareUpdateSettings.CheckInterval = this.FirmwareUpdateCheckInterval;
            }

            // Store is awaited before NotifyChange, so listeners are signalled only after the
            // write completes; the controller callback and navigation follow.
            await this.app_settings_service_.Store();
            settings.NotifyChange();

            this.controller_.onOK();
            // Absolute route back to the main page after saving.
            await this.navigation_.GoToAsync((ShellNavigationState)"//MainPage");
        }

        private void ResetInfoPanels()
        {
            this.ConnectionFileError = false;
            this.ConnectionSuccess = false;
            this.ServerNotFound = false;
            this.ConnectionError = false;
        }

        /// <summary>
        /// Raises the change for the computed FirmwareUpdateControlsEnabled whenever the enabled
        /// flag changes.
        /// </summary>
        partial void OnFirmwareUpdateEnabledChanged(bool value)
        {
            this.OnPropertyChanged(nameof(this.FirmwareUpdateControlsEnabled));
        }

        partial void OnFirmwareUpdateEditableChanged(bool value)
        {
            this.OnPropertyChanged(nameof(this.FirmwareUpdateControlsEnabled));
        }

        private static string NormalizeFirmwareAddressInput(string input)
        {
            // Drops control characters such as tab or newline but keeps spaces and all other
            // characters; trimming happens only in Ok.
            string filtered = new string(input.Where(ch => !char.IsControl(ch)).ToArray());
            // Same 200-character cap as ServerAddress, applied after control characters are
            // removed.
            if (filtered.Length > 200)
            {
                filtered = filtered.Substring(0, 200);
            }

            return filtered;
        }
    }
}
