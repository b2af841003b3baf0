/*
 * Loads the app settings and the menu restrictions from two JSON files, and writes only the app
 * settings back. Load must run before Settings or MenuRestrictions is read, because both throw
 * InvalidOperationException until then. After Load both are non-null, since an IO or parse failure
 * is logged and replaced by a default object. Loaded settings pass through
 * EnsureSettingsIntegrity, and Store uses the same converter list as loading.
 */
using NLog;
using ScreenInStyle.AppSettings.Converters;
using ScreenInStyle.Hotkey;
using Newtonsoft.Json;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.AppSettings
{
    public class AppSettingsService : IAppSettingsService
    {
        public AppSettings Settings => settings_ ?? throw new InvalidOperationException("Not loaded");
        public MenuRestrictions MenuRestrictions => menu_restrictions_ ?? throw new InvalidOperationException("Not laoded");


        public AppSettingsService(string setting_file_path, string menu_restriction_file_path)
        {
            setting_file_path_ = setting_file_path;
            menu_restriction_file_path_ = menu_restriction_file_path;
        }

        /// <summary>
        /// Settings load first, then menu restrictions. An IO or parse failure in the first is
        /// handled inside it, so the second still runs.
        /// </summary>
        public async Task Load()
        {
            await LoadAppSettings().ConfigureAwait(false);
            await LoadMenuRestrictions().ConfigureAwait(false);
        }

        public async Task Store()
        {
            await StoreAppSettings().ConfigureAwait(false);
        }

        private async Task LoadAppSettings()
        {
            try
            {
                // A missing file raises FileNotFoundException, which is an IOException, so a first
                // run logs an error and falls back to defaults.
                var text = await File.ReadAllTextAsync(setting_file_path_).ConfigureAwait(false);
                // Deserializing the text "null" yields null rather than throwing, and the check
                // below covers that case too.
                settings_ = JsonConvert.DeserializeObject<AppSettings>(text, Converters);
                logger_.Debug("Loaded settings: {}",
                    JsonConvert.SerializeObject(settings_, Converters));
            }
            catch (IOException e)
            {
                logger_.Error(e, "Failed to read settings.json.");
            }
            catch (JsonException e)
            {
                logger_.Error(e, "Failed to parse settings.json");
            }

            // Ensure the setting exists.
            if (settings_ == null)
                settings_ = new AppSettings();

            // Runs on every load, including on a freshly created default object. It may change
            // settings only in memory; nothing reaches the file until Store.
            EnsureSettingsIntegrity();
        }

        private async Task StoreAppSettings()
        {
            try
            {
                // Indented output keeps the file readable. The converters must match those used in
                // LoadAppSettings so that IMonitor values round-trip.
                var serializer_settings = new JsonSerializerSettings
                {
                     Formatting = Formatting.Indented,
                    Converters = Converters
                };
                var text = JsonConvert.SerializeObject(settings_, serializer_settings);
                // The app data folder does not exist before the first save.
                Directory.CreateDirectory(Path.GetDirectoryName(setting_file_path_)!);
                await File.WriteAllTextAsync(setting_file_path_, text).ConfigureAwait(false);
            }
            catch (IOException e)
            {
                logger_.Error(e, "Failed to write settings.json");
            }
        }

        private async Task LoadMenuRestrictions()
        {
            try
            {
                // The file is optional. When it is absent nothing is read, and every restriction
                // flag keeps its default of false.
                if (File.Exists(menu_restriction_file_path_))
                {
                    var text = await File.ReadAllTextAsync(menu_restriction_file_path_).ConfigureAwait(false);
                    menu_restrictions_ = JsonConvert.DeserializeObject<MenuRestrictions>(text)!;
                    logger_.Debug("Loaded menu restrictions: {}",
                        JsonConvert.SerializeObject(menu_restrictions_));
                }
            }
            catch (IOException e)
            {
                logger_.Error(e, "Failed to read menu_restrictions.json.");
            }
            catch (JsonException e)
            {
                logger_.Error(e, "Failed to parse menu_restrictions.json");
            }

            // Ensure the setting exists.
            if (menu_restrictions_ == null)
                menu_restrictions_ = new MenuRestrictions();
        }

        /// <summary>
        /// Turns on AllowUseCompatibilityMode when it is off but any hotkey uses an input port or
        /// multi-window layout action; it never turns the mode off. Example: with the mode off and
        /// one InputPort hotkey present, the mode becomes true and one info line is logged.
        /// </summary>
        private void EnsureSettingsIntegrity()
        {
            if (settings_ == null)
                return;

            logger_.Info("Ensuring settings integrity");

            // If compatibility mode is disabled
            // and the settings contain the restricted operations,
            // turn on the compatibility mode to use the specific operations.
            if (!settings_.General.AllowUseCompatibilityMode)
            {
                if (settings_.Hotkey.Hotkeys.Any(
                    h => h.Action is HotkeyActionInputPort || h.Action is HotkeyActionMultiWindowLayout))
                {
                    settings_.General.AllowUseCompatibilityMode = true;
                    logger_.Info("Compatibility mode enabled due to existing hotkeys");
                }
            }
        }

        private readonly string menu_restriction_file_path_;
        private readonly string setting_file_path_;

        private AppSettings? settings_ = null;
        private MenuRestrictions? menu_restrictions_ = null;

        /// <summary>
        /// Shared by load and store; SingleTypeInterfaceConverter maps IMonitor properties to
        /// MonitorIdentifier.
        /// </summary>
        private static readonly JsonConverter[] Converters = new JsonConverter[]
        {
            new SingleTypeInterfaceConverter<IMonitor, MonitorIdentifier>()
        };

        private static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();
    }
}
