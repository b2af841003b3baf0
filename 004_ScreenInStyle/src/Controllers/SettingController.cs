/*
 * Keeps the application's settings in memory and moves them between those objects, a flat
 * AppConfig record, and JSON files in the machine-wide application-data folder. Each settings
 * group has a live object that serialize writes and deserialize refills. For six of the groups
 * there is also a separate Temp object, and restoreDefault resets only those Temp objects.
 * deserialize resets the live objects, reads config.json, can merge config_update.json over it,
 * splits the result with convertFromAppConfig, and passes each piece to init on the existing
 * objects. Help links come from a local help.json and a guide link from a remote JSON document,
 * each picked for the current culture's language with English as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using ScreenInStyle.Models.Settings;
using ScreenInStyle.Models.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;
using System.Threading;
using ScreenInStyle.Models.Common;
using ScreenInStyleCommon;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// One instance owns every settings object. The static members convert and read or write
    /// AppConfig records without touching any instance state.
    /// </summary>
    public class SettingController
    {
        /// <summary>
        /// Selects which Temp object restoreDefault resets. All covers the six Temp groups, and a
        /// value with no case in that switch resets nothing.
        /// </summary>
        public enum SettingType
        {
            All,
            AutoColorMode,
            Power,
            MultiMonitorSync,
            Circadian,
            Hotkey,
            ServerSettings,
            MyColorSetting,
        }

        /// <summary>
        /// Each group below is a pair: the live object that serialize writes and deserialize fills,
        /// and a Temp object. The Temp object is a separate instance created by init and reset only
        /// by restoreDefault.
        /// </summary>
        private AutoColorModeConfig _autoColorModeConfig;
        private AutoColorModeConfig _autoColorModeConfigTemp;
        private PowerConfig _powerConfig;
        private PowerConfig _powerConfigTemp;
        private MultiMonitorSyncConfig _multiMonitorSyncConfig;
        private MultiMonitorSyncConfig _multiMonitorSyncConfigTemp;
        private CircadianConfig _circadianConfig;
        private CircadianConfig _circadianConfigTemp;
        private HotkeyConfig _hotkeyConfig;
        private HotkeyConfig _hotkeyConfigTemp;
        private ServerSettingsConfig _serverSettingsConfig;
        private ServerSettingsConfig _serverSettingsConfigTemp;
        /// <summary>
        /// Has no Temp copy. After loading, deserialize may force its allowUseCompatibilityMode to
        /// true.
        /// </summary>
        private OtherConfig _otherConfig;
        /// <summary>
        /// Empty until the background continuation started by deserializeGuide finds a windowsGuide
        /// entry. Read it only after that method's callback has run.
        /// </summary>
        private string _guideUrl;
        /// <summary>
        /// Cleared and then replaced by a new dictionary in deserializeHelp. A reference taken from
        /// helpUrls before that call ends up pointing at an emptied, abandoned dictionary.
        /// </summary>
        private Dictionary<WindowController.WindowType, string> _helpUrls;
        /// <summary>
        /// Has no Temp copy. Unlike most live groups, it can be replaced through the public setter,
        /// and serialize writes whatever object is stored here.
        /// </summary>
        private MyColorSettingConfig _myColorSettingConfig;

        /// <summary>
        /// Address of the remote JSON document that getAppJson downloads with a GET request and a
        /// ten-second timeout.
        /// </summary>
        public static string GuidePath { get { return "https://www.evsator.co.jp/update/ScreenInStyle.json"; } }


        /// <summary>
        /// Live objects are exposed without a setter. deserialize updates them by calling init on
        /// the same instances, so anyone holding one of these references sees the loaded values.
        /// </summary>
        public AutoColorModeConfig autoColorModeConfig { get { return _autoColorModeConfig; } }
        /// <summary>
        /// Temp objects can be swapped from outside. restoreDefault resets whichever object is
        /// stored in the field at the time of the call.
        /// </summary>
        public AutoColorModeConfig autoColorModeConfigTemp
        {
            get { return _autoColorModeConfigTemp; }
            set { _autoColorModeConfigTemp = value; }
        }
        public PowerConfig powerConfig { get { return _powerConfig; } }
        public PowerConfig powerConfigTemp
        {
            get { return _powerConfigTemp; }
            set { _powerConfigTemp = value; }
        }
        public MultiMonitorSyncConfig multiMonitorSyncConfig { get { return _multiMonitorSyncConfig; } }
        public MultiMonitorSyncConfig multiMonitorSyncConfigTemp
        {
            get { return _multiMonitorSyncConfigTemp; }
            set { _multiMonitorSyncConfigTemp = value; }
        }
        public CircadianConfig circadianConfig { get { return _circadianConfig; } }
        public CircadianConfig circadianConfigTemp
        {
            get { return _circadianConfigTemp; }
            set { _circadianConfigTemp = value; }
        }
        /// <summary>
        /// The hotkey group is the one original-pair live object with a setter. Replacing it here
        /// changes what serialize writes and what deserialize refills.
        /// </summary>
        public HotkeyConfig hotkeyConfig
        {
            get { return _hotkeyConfig; }
            set { _hotkeyConfig = value; }
        }
        public HotkeyConfig hotkeyConfigTemp
        {
            get { return _hotkeyConfigTemp; }
            set { _hotkeyConfigTemp = value; }
        }

        public ServerSettingsConfig serverSettingsConfig { get { return _serverSettingsConfig; } }
        public ServerSettingsConfig serverSettingsConfigTemp
        {
            get { return _serverSettingsConfigTemp; }
            set { _serverSettingsConfigTemp = value; }
        }
        public OtherConfig otherConfig { get { return _otherConfig; } }
        public string guideUrl { get { return _guideUrl; } }
        public Dictionary<WindowController.WindowType, string> helpUrls { get { return _helpUrls; } }

        public MyColorSettingConfig myColorSettingConfig
        {
            get { return _myColorSettingConfig; }
            set { _myColorSettingConfig = value; }
        }
        /// <summary>
        /// These three are created once with the controller and never reassigned. init() does not
        /// touch them, while deserialize refills them in place with init(null) followed by init of
        /// the loaded object.
        /// </summary>
        public SlicerConfig slicerConfig { get; } = new SlicerConfig();
        public MPUConfig mpuConfig { get; } = new MPUConfig();
        public DisabledMenusConfig disabledMenusConfig { get; } = new DisabledMenusConfig();

        /// <summary>
        /// Builds default objects for every group. Nothing is read from disk until deserialize is
        /// called.
        /// </summary>
        public SettingController()
        {
            init();
        }

        /// <summary>
        /// Replaces every settings field with a new default instance, empties the guide URL and
        /// starts a new help-URL dictionary. slicerConfig, mpuConfig and disabledMenusConfig are
        /// not affected. References read from the properties before a repeated call keep pointing
        /// at the old objects, which the controller no longer uses.
        /// </summary>
        public void init()
        {
            _autoColorModeConfig = new AutoColorModeConfig();
            _autoColorModeConfigTemp = new AutoColorModeConfig();
            _powerConfig = new PowerConfig();
            _powerConfigTemp = new PowerConfig();
            _multiMonitorSyncConfig = new MultiMonitorSyncConfig();
            _multiMonitorSyncConfigTemp = new MultiMonitorSyncConfig();
            _circadianConfig = new CircadianConfig();
            _circadianConfigTemp = new CircadianConfig();
            _hotkeyConfig = new HotkeyConfig();
            _hotkeyConfigTemp = new HotkeyConfig();
            _serverSettingsConfig = new ServerSettingsConfig();
            _serverSettingsConfigTemp = new ServerSettingsConfig();
            _otherConfig = new OtherConfig();
            _myColorSettingConfig = new MyColorSettingConfig();
            _guideUrl = string.Empty;
            _helpUrls = new Dictionary<WindowController.WindowType, string>();
        }

        /// <summary>
        /// Flattens the settings groups into one AppConfig whose fields become the keys of
        /// config.json. Values are copied field by field. uint values become int, and enum-like
        /// values become strings. Objects and lists such as hotkeyActions and slicer items are
        /// assigned directly rather than rebuilt. Every argument is dereferenced, so none may be
        /// null. convertFromAppConfig is the exact inverse mapping, so a field added here needs its
        /// counterpart there.
        /// </summary>
        public static AppConfig convertToAppConfig(AutoColorModeConfig autoColorModeConfig, PowerConfig powerConfig, MultiMonitorSyncConfig multiMonitorSyncConfig, CircadianConfig circadianConfig, HotkeyConfig hotkeyConfig, ServerSettingsConfig serverSettingsConfig, OtherConfig otherConfig, MyColorSettingConfig myColorSettingConfig, SlicerConfig slicerConfig, MPUConfig mpuConfig, DisabledMenusConfig disabledMenusConfig)
        {
            var appConfig = new AppConfig();

            appConfig.autoColorModeEnabled = autoColorModeConfig.autoColorModeEnabled;
            // A new dictionary is built so that the uint values can be stored as int. In the
            // default unchecked context, a value above int.MaxValue wraps: 4294967295 becomes -1.
            // convertFromAppConfig's cast back to UInt32 then restores 4294967295, so the round
            // trip keeps the number.
            appConfig.autoColorModeRegisteredApps = new Dictionary<string, int>();
            foreach (KeyValuePair<string, uint> pair in autoColorModeConfig.registeredApps)
            {
                appConfig.autoColorModeRegisteredApps[pair.Key] = (int)pair.Value;
            }
            appConfig.autoColorModeDefaultColorModeEnabled = autoColorModeConfig.defaultColorModeEnabled;
            // Same uint to int cast as the registered apps. Small mode numbers such as 3 pass
            // through unchanged.
            appConfig.autoColorModeDefaultColorMode = (int)autoColorModeConfig.defaultColorMode;

            appConfig.monitorOffDesktopShortcut = powerConfig.monitorOffDesktopShortcut;
            appConfig.ecoViewSenseSync = powerConfig.ecoViewSenseSync;
            appConfig.powerButtonSync = powerConfig.powerButtonSync;
            appConfig.lockAfterMonitorOff = powerConfig.lockAfterMonitorOff;
            appConfig.monitorOffTimer = powerConfig.monitorOffTimer;
            appConfig.lockTimer = powerConfig.lockTimer;
            appConfig.sleepTimer = powerConfig.sleepTimer;

            // The flag names differ between the two sides, for example colorTemperature is stored
            // as multiMonitorSyncTemperature. Renames must keep both converters in step.
            appConfig.multiMonitorSyncColorMode = multiMonitorSyncConfig.colorMode;
            appConfig.multiMonitorSyncBrightness = multiMonitorSyncConfig.brightness;
            appConfig.multiMonitorSyncContrast = multiMonitorSyncConfig.contrast;
            appConfig.multiMonitorSyncTemperature = multiMonitorSyncConfig.colorTemperature;
            appConfig.multiMonitorSyncGamma = multiMonitorSyncConfig.gamma;
            appConfig.autoEcoViewSync = multiMonitorSyncConfig.autoEcoViewSync;

            appConfig.circadianEnabled = circadianConfig.circadianEnabled;
            appConfig.circadianMaxTime = circadianConfig.maxTime;
            // Temperatures are stored as int. A value such as 6500 is unchanged, and values above
            // int.MaxValue wrap the same way as the registered apps.
            appConfig.circadianMaxTemperature = (int)circadianConfig.maxColorTemperature;
            appConfig.circadianMinTime = circadianConfig.minTime;
            appConfig.circadianMinTemperature = (int)circadianConfig.minColorTemperature;

            appConfig.hotkeyEnabled = hotkeyConfig.hotkeyEnabled;
            appConfig.hotkeyActions = hotkeyConfig.hotkeyActions;

            appConfig.serverConnectionEnabled = serverSettingsConfig.serverConnectionEnabled;
            appConfig.serverAddress = serverSettingsConfig.serverAddress;

            // When the settings say they need not be persisted, the AppConfig field stays null. On
            // load, convertFromAppConfig then skips the whole block and the new object's defaults
            // apply. Otherwise all four values are written.
            if (serverSettingsConfig.centrallyManagedFirmwareUpdateSettings.ShouldPersistAsNull())
            {
                appConfig.centrallyManagedFirmwareUpdate = null;
            }
            else
            {
                var settings = serverSettingsConfig.centrallyManagedFirmwareUpdateSettings;
                // An empty RootUri is stored as null, so on load it is not copied back and the
                // default RootUri stays. CheckInterval is stored as its enum name, which
                // convertFromAppConfig parses case-insensitively.
                appConfig.centrallyManagedFirmwareUpdate = new CentrallyManagedFirmwareUpdateConfig()
                {
                    Enabled = settings.Enabled,
                    RootUri = string.IsNullOrEmpty(settings.RootUri) ? null : settings.RootUri,
                    CheckInterval = settings.CheckInterval.ToString(),
                    AllowUserConfiguration = settings.AllowUserConfiguration
                };
            }

            // The other-settings flags are copied as they are. A value forced to true by
            // deserialize's compatibility check is written here once serialize runs.
            appConfig.skipMonitorInitialization = otherConfig.skipMonitorInitialization;
            appConfig.powerButtonSyncSignalOff = otherConfig.powerButtonSyncSignalOff;
            appConfig.powerStateNotificationSync = otherConfig.powerStateNotificationSync;
            appConfig.hideNoEdidMonitors = otherConfig.hideNoEdidMonitors;
            appConfig.automaticallyCheckForUpdates = otherConfig.automaticallyCheckForUpdates;
            appConfig.allowUseCompatibilityMode = otherConfig.allowUseCompatibilityMode;

            // Copies every color-setting field, including the per-channel gains and measured
            // values. On load, each of these is restored only when present, except
            // autoEcoViewSettings.
            appConfig.myColorSettingEnabled = myColorSettingConfig.isEnabled;
            appConfig.myColorSettingAutoApply = myColorSettingConfig.isAutoApply;
            appConfig.myColorSettingSerial = myColorSettingConfig.serial;
            appConfig.myColorSettingProduct = myColorSettingConfig.product;
            appConfig.myColorSettingUsbPowerDelivery = myColorSettingConfig.usbPowerDelivery;
            appConfig.myColorSettingColorMode = myColorSettingConfig.colorMode;
            appConfig.myColorSettingBrightness = myColorSettingConfig.brightness;
            appConfig.myColorSettingContrast = myColorSettingConfig.contrast;
            appConfig.myColorSettingTemperature = myColorSettingConfig.colorTemperature;
            appConfig.myColorSettingGamma = myColorSettingConfig.gamma;
            appConfig.myColorSettingRGain = myColorSettingConfig.rGain;
            appConfig.myColorSettingGGain = myColorSettingConfig.gGain;
            appConfig.myColorSettingBGain = myColorSettingConfig.bGain;
            appConfig.myColorSettingRMeasuredCandela = myColorSettingConfig.rMeasuredCandela;
            appConfig.myColorSettingGMeasuredCandela = myColorSettingConfig.gMeasuredCandela;
            appConfig.myColorSettingBMeasuredCandela = myColorSettingConfig.bMeasuredCandela;
            appConfig.myColorSettingmaxGain = myColorSettingConfig.maxGain;
            appConfig.myColorSettingmaxBrightness = myColorSettingConfig.maxBrightness;
            appConfig.myColorSettingAutoEcoViewSettings = myColorSettingConfig.autoEcoViewSettings;

            // The slicer group maps to the screenLayout keys. The custom layout list and the items
            // list are assigned directly.
            appConfig.screenLayoutCustomLayouts = slicerConfig.CustomLayout;
            appConfig.screenLayoutEnabled = slicerConfig.IsEnabled;
            appConfig.screenLayoutSettings = slicerConfig.Items;
            appConfig.screenLayoutRightClickControlEnabled = slicerConfig.IsRightClickControlEnabled;
            
            // PositionIndicatorEnabled is stored under the key mpuPointerIndicatorEnabled.
            // convertFromAppConfig reads that same key back.
            appConfig.mpuWarpEnabled = mpuConfig.WarpEnabled;
            appConfig.mpuSmoothEnabled = mpuConfig.SmoothEnabled;
            appConfig.mpuPointerIndicatorEnabled = mpuConfig.PositionIndicatorEnabled;
            
            // Menu flags are renamed on the way out: Slicer becomes disableMenuScreenLayout, and
            // VolumeAndEco becomes disableMenuVolumeAndEcoView. convertFromAppConfig reverses
            // exactly this mapping.
            appConfig.disableMenuScreenLayout = disabledMenusConfig.Slicer;
            appConfig.disableMenuMultiMonitorSync = disabledMenusConfig.MultiMonitorSync;
            appConfig.disableMenuMyColorSetting = disabledMenusConfig.MyColorSetting;
            appConfig.disableMenuAutoColorMode = disabledMenusConfig.AutoColorMode;
            appConfig.disableMenuCircadian = disabledMenusConfig.Circadian;
            appConfig.disableMenuHotkey = disabledMenusConfig.Hotkey;
            appConfig.disableMenuPowerControl = disabledMenusConfig.PowerControl;
            appConfig.disableMenuServerSetting = disabledMenusConfig.ServerSetting;
            appConfig.disableMenuWindowsGuide = disabledMenusConfig.WindowsGuide;
            appConfig.disableMenuColorAdjustment = disabledMenusConfig.ColorAdjustment;
            appConfig.disableMenuVolumeAndEcoView = disabledMenusConfig.VolumeAndEco;
            appConfig.disableMenuMousePointerTools = disabledMenusConfig.MousePointerTools;

            return appConfig;
        }

        /// <summary>
        /// Rebuilds new settings objects from an AppConfig. appConfig itself must not be null. Most
        /// fields are applied only when present, so a key missing from the file leaves the new
        /// object's constructor default rather than an earlier value. The result nests four groups
        /// in the eighth item because Tuple holds seven items before its Rest, which must itself be
        /// a tuple. deserialize unpacks Item1 to Item7 and then Rest.Item1 to Rest.Item4 in this
        /// order.
        /// </summary>
        public static Tuple<AutoColorModeConfig, PowerConfig, MultiMonitorSyncConfig, CircadianConfig, HotkeyConfig, ServerSettingsConfig, OtherConfig, Tuple<MyColorSettingConfig, SlicerConfig, MPUConfig, DisabledMenusConfig>> convertFromAppConfig(AppConfig appConfig)
        {
            var autoColorModeConfig = new AutoColorModeConfig();
            var powerConfig = new PowerConfig();
            var multiMonitorSyncConfig = new MultiMonitorSyncConfig();
            var circadianConfig = new CircadianConfig();
            var hotkeyConfig = new HotkeyConfig();
            var serverSettingsConfig = new ServerSettingsConfig();
            var otherConfig = new OtherConfig();
            var myColorSettingConfig = new MyColorSettingConfig();

            // Pattern used for the older groups: test the nullable, then cast it to the settings
            // field's non-nullable type.
            if (appConfig.autoColorModeEnabled != null)
            {
                autoColorModeConfig.autoColorModeEnabled = (bool)appConfig.autoColorModeEnabled;
            }
            if (appConfig.autoColorModeRegisteredApps != null)
            {
                foreach (KeyValuePair<string, int> pair in appConfig.autoColorModeRegisteredApps)
                {
                    // The indexer assignment means a key replaces any entry already present. A
                    // stored -1 comes back as 4294967295, the value convertToAppConfig wrapped.
                    autoColorModeConfig.registeredApps[pair.Key] = (UInt32)pair.Value;
                }
            }
            if (appConfig.autoColorModeDefaultColorModeEnabled != null)
            {
                autoColorModeConfig.defaultColorModeEnabled = (bool)appConfig.autoColorModeDefaultColorModeEnabled;
            }
            if (appConfig.autoColorModeDefaultColorMode != null)
            {
                // Casts the stored int back to uint. The cast is the inverse of the one in
                // convertToAppConfig.
                autoColorModeConfig.defaultColorMode = (uint)appConfig.autoColorModeDefaultColorMode;
            }

            if (appConfig.monitorOffDesktopShortcut != null)
            {
                powerConfig.monitorOffDesktopShortcut = (bool)appConfig.monitorOffDesktopShortcut;
            }
            if (appConfig.ecoViewSenseSync != null)
            {
                powerConfig.ecoViewSenseSync = (bool)appConfig.ecoViewSenseSync;
            }
            if (appConfig.powerButtonSync != null)
            {
                powerConfig.powerButtonSync = (bool)appConfig.powerButtonSync;
            }
            if (appConfig.lockAfterMonitorOff != null)
            {
                powerConfig.lockAfterMonitorOff = (bool)appConfig.lockAfterMonitorOff;
            }
            // The timer values are copied without a cast, so both sides hold the same type and a
            // null keeps the default.
            if (appConfig.monitorOffTimer != null)
            {
                powerConfig.monitorOffTimer = appConfig.monitorOffTimer;
            }
            if (appConfig.lockTimer != null)
            {
                powerConfig.lockTimer = appConfig.lockTimer;
            }
            if (appConfig.sleepTimer != null)
            {
                powerConfig.sleepTimer = appConfig.sleepTimer;
            }

            if (appConfig.multiMonitorSyncColorMode != null)
            {
                // The nullable flags are cast to bool only after the null test, which keeps a
                // missing key from throwing.
                multiMonitorSyncConfig.colorMode = (bool)appConfig.multiMonitorSyncColorMode;
            }
            if (appConfig.multiMonitorSyncBrightness != null)
            {
                multiMonitorSyncConfig.brightness = (bool)appConfig.multiMonitorSyncBrightness;
            }
            if (appConfig.multiMonitorSyncContrast != null)
            {
                multiMonitorSyncConfig.contrast = (bool)appConfig.multiMonitorSyncContrast;
            }
            if (appConfig.multiMonitorSyncTemperature != null)
            {
                multiMonitorSyncConfig.colorTemperature = (bool)appConfig.multiMonitorSyncTemperature;
            }
            if (appConfig.multiMonitorSyncGamma != null)
            {
                multiMonitorSyncConfig.gamma = (bool)appConfig.multiMonitorSyncGamma;
            }
            if (appConfig.autoEcoViewSync != null)
            {
                multiMonitorSyncConfig.autoEcoViewSync = (bool)appConfig.autoEcoViewSync;
            }

            if (appConfig.circadianEnabled != null)
            {
                circadianConfig.circadianEnabled = (bool)appConfig.circadianEnabled;
            }
            // The times are copied as they are. The temperatures below go back from int to uint,
            // undoing the cast in convertToAppConfig.
            if (appConfig.circadianMaxTime != null)
            {
                circadianConfig.maxTime = appConfig.circadianMaxTime;
            }
            if (appConfig.circadianMaxTemperature != null)
            {
                circadianConfig.maxColorTemperature = (uint)appConfig.circadianMaxTemperature;
            }
            if (appConfig.circadianMinTime != null)
            {
                circadianConfig.minTime = appConfig.circadianMinTime;
            }
            if (appConfig.circadianMinTemperature != null)
            {
                circadianConfig.minColorTemperature = (uint)appConfig.circadianMinTemperature;
            }

            if (appConfig.hotkeyEnabled != null)
            {
                hotkeyConfig.hotkeyEnabled = (bool)appConfig.hotkeyEnabled;
            }
            // The action collection is taken over directly from the deserialized record.
            if (appConfig.hotkeyActions != null)
            {
                hotkeyConfig.hotkeyActions = appConfig.hotkeyActions;
            }

            if (appConfig.serverConnectionEnabled != null)
            {
                serverSettingsConfig.serverConnectionEnabled = (bool)appConfig.serverConnectionEnabled;
            }
            if (appConfig.serverAddress != null)
            {
                serverSettingsConfig.serverAddress = appConfig.serverAddress;
            }

            // A null block keeps the new ServerSettingsConfig defaults for all four
            // firmware-update fields. Inside the block, each field is still applied separately.
            if (appConfig.centrallyManagedFirmwareUpdate != null)
            {
                if (appConfig.centrallyManagedFirmwareUpdate.Enabled != null)
                {
                    serverSettingsConfig.centrallyManagedFirmwareUpdateSettings.Enabled = (bool)appConfig.centrallyManagedFirmwareUpdate.Enabled;
                }
                if (appConfig.centrallyManagedFirmwareUpdate.RootUri != null)
                {
                    serverSettingsConfig.centrallyManagedFirmwareUpdateSettings.RootUri = appConfig.centrallyManagedFirmwareUpdate.RootUri;
                }
                // Enum.TryParse ignores letter case, so a name written in any casing matches. An
                // unrecognised string leaves the default CheckInterval in place.
                if (appConfig.centrallyManagedFirmwareUpdate.CheckInterval != null
                    && Enum.TryParse(appConfig.centrallyManagedFirmwareUpdate.CheckInterval, true, out ScreenInStyleCommon.FirmwareUpdate.CheckInterval checkInterval))
                {
                    serverSettingsConfig.centrallyManagedFirmwareUpdateSettings.CheckInterval = checkInterval;
                }
                if (appConfig.centrallyManagedFirmwareUpdate.AllowUserConfiguration != null)
                {
                    serverSettingsConfig.centrallyManagedFirmwareUpdateSettings.AllowUserConfiguration = (bool)appConfig.centrallyManagedFirmwareUpdate.AllowUserConfiguration;
                }
            }

            // These flags are restored only when present. allowUseCompatibilityMode may still be
            // raised afterwards in deserialize.
            if (appConfig.skipMonitorInitialization != null)
            {
                otherConfig.skipMonitorInitialization = (bool)appConfig.skipMonitorInitialization;
            }
            if (appConfig.powerButtonSyncSignalOff != null)
            {
                otherConfig.powerButtonSyncSignalOff = (bool)appConfig.powerButtonSyncSignalOff;
            }
            if (appConfig.powerStateNotificationSync != null)
            {
                otherConfig.powerStateNotificationSync = (bool)appConfig.powerStateNotificationSync;
            }
            if (appConfig.hideNoEdidMonitors != null)
            {
                otherConfig.hideNoEdidMonitors = (bool)appConfig.hideNoEdidMonitors;
            }
            if (appConfig.automaticallyCheckForUpdates != null)
            {
                otherConfig.automaticallyCheckForUpdates = (bool)appConfig.automaticallyCheckForUpdates;
            }
            if (appConfig.allowUseCompatibilityMode != null)
            {
                otherConfig.allowUseCompatibilityMode = (bool)appConfig.allowUseCompatibilityMode;
            }

            if (appConfig.myColorSettingEnabled != null)
            {
                myColorSettingConfig.isEnabled = (bool)appConfig.myColorSettingEnabled;
            }
            if (appConfig.myColorSettingAutoApply != null)
            {
                myColorSettingConfig.isAutoApply = (bool)appConfig.myColorSettingAutoApply;
            }
            if (appConfig.myColorSettingSerial != null)
            {
                myColorSettingConfig.serial = appConfig.myColorSettingSerial;
            }
            if (appConfig.myColorSettingUsbPowerDelivery != null)
            {
                // The usbPowerDelivery, color mode, brightness, temperature, gain and candela
                // values return to uint. Contrast and gamma return to double.
                myColorSettingConfig.usbPowerDelivery = (uint)appConfig.myColorSettingUsbPowerDelivery;
            }
            if (appConfig.myColorSettingProduct != null)
            {
                myColorSettingConfig.product = appConfig.myColorSettingProduct;
            }
            if (appConfig.myColorSettingColorMode != null)
            {
                myColorSettingConfig.colorMode = (uint)appConfig.myColorSettingColorMode;
            }
            if (appConfig.myColorSettingBrightness != null)
            {
                myColorSettingConfig.brightness = (uint)appConfig.myColorSettingBrightness;
            }
            if (appConfig.myColorSettingContrast != null)
            {
                myColorSettingConfig.contrast = (double)appConfig.myColorSettingContrast;
            }
            if (appConfig.myColorSettingTemperature != null)
            {
                myColorSettingConfig.colorTemperature = (uint)appConfig.myColorSettingTemperature;
            }
            if (appConfig.myColorSettingGamma != null)
            {
                myColorSettingConfig.gamma = (double)appConfig.myColorSettingGamma;
            }
            if (appConfig.myColorSettingRGain != null)
            {
                myColorSettingConfig.rGain = (uint)appConfig.myColorSettingRGain;
            }
            if (appConfig.myColorSettingGGain != null)
            {
                myColorSettingConfig.gGain = (uint)appConfig.myColorSettingGGain;
            }
            if (appConfig.myColorSettingBGain != null)
            {
                myColorSettingConfig.bGain = (uint)appConfig.myColorSettingBGain;
            }
            if (appConfig.myColorSettingRMeasuredCandela != null)
            {
                myColorSettingConfig.rMeasuredCandela = (uint)appConfig.myColorSettingRMeasuredCandela;
            }
            if (appConfig.myColorSettingGMeasuredCandela != null)
            {
                myColorSettingConfig.gMeasuredCandela = (uint)appConfig.myColorSettingGMeasuredCandela;
            }
            if (appConfig.myColorSettingBMeasuredCandela != null)
            {
                myColorSettingConfig.bMeasuredCandela = (uint)appConfig.myColorSettingBMeasuredCandela;
            }
            if (appConfig.myColorSettingmaxGain != null)
            {
                myColorSettingConfig.maxGain = (uint)appConfig.myColorSettingmaxGain;
            }
            if (appConfig.myColorSettingmaxBrightness != null)
            {
                myColorSettingConfig.maxBrightness = (uint)appConfig.myColorSettingmaxBrightness;
            }
            // Assigned even when the key is missing. A null then replaces whatever the new
            // object's constructor set, unlike the guarded fields above.
            myColorSettingConfig.autoEcoViewSettings = appConfig.myColorSettingAutoEcoViewSettings;
            
            // The newer groups use ?? and GetValueOrDefault instead of guards. A missing flag
            // becomes false and a missing list becomes an empty list, whatever the constructors
            // would otherwise give.
            var slicerConfig = new SlicerConfig
            {
                CustomLayout = appConfig.screenLayoutCustomLayouts ?? new List<ILayout>(),
                IsEnabled = appConfig.screenLayoutEnabled.GetValueOrDefault(),
                Items = appConfig.screenLayoutSettings ?? new List<SlicerConfigItem>(),
                IsRightClickControlEnabled = appConfig.screenLayoutRightClickControlEnabled.GetValueOrDefault()
            };

            // A missing flag here also becomes false, for example when a file saved without these
            // keys is loaded.
            var mpuConfig = new MPUConfig
            {
                WarpEnabled = appConfig.mpuWarpEnabled.GetValueOrDefault(),
                SmoothEnabled = appConfig.mpuSmoothEnabled.GetValueOrDefault(),
                PositionIndicatorEnabled = appConfig.mpuPointerIndicatorEnabled.GetValueOrDefault(),
            };

            // Each menu flag defaults to false when absent, so a menu is hidden only when the file
            // sets its flag to true.
            var disabledMenusConfig = new DisabledMenusConfig
            {
                Slicer = appConfig.disableMenuScreenLayout.GetValueOrDefault(),
                MultiMonitorSync = appConfig.disableMenuMultiMonitorSync.GetValueOrDefault(),
                MyColorSetting = appConfig.disableMenuMyColorSetting.GetValueOrDefault(),
                AutoColorMode = appConfig.disableMenuAutoColorMode.GetValueOrDefault(),
                Circadian = appConfig.disableMenuCircadian.GetValueOrDefault(),
                Hotkey = appConfig.disableMenuHotkey.GetValueOrDefault(),
                PowerControl = appConfig.disableMenuPowerControl.GetValueOrDefault(),
                ServerSetting = appConfig.disableMenuServerSetting.GetValueOrDefault(),
                WindowsGuide = appConfig.disableMenuWindowsGuide.GetValueOrDefault(),
                ColorAdjustment = appConfig.disableMenuColorAdjustment.GetValueOrDefault(),
                VolumeAndEco = appConfig.disableMenuVolumeAndEcoView.GetValueOrDefault(),
                MousePointerTools = appConfig.disableMenuMousePointerTools.GetValueOrDefault(),
            };

            // The four newer groups go into the nested tuple in the order that deserialize reads
            // from Rest.
            return new Tuple<AutoColorModeConfig, PowerConfig, MultiMonitorSyncConfig, CircadianConfig, HotkeyConfig, ServerSettingsConfig, OtherConfig, Tuple<MyColorSettingConfig, SlicerConfig, MPUConfig, DisabledMenusConfig>>(autoColorModeConfig, powerConfig, multiMonitorSyncConfig, circadianConfig, hotkeyConfig, serverSettingsConfig, otherConfig, Tuple.Create(myColorSettingConfig, slicerConfig, mpuConfig, disabledMenusConfig));
        }

        /// <summary>
        /// config.json lives in the machine-wide application-data folder, so all users of the
        /// machine share it. File.WriteAllText does not create missing folders, so if the folder is
        /// missing, the write fails with an exception that is logged.
        /// </summary>
        private static string Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/EVSATOR/Screen InStyle/config.json";
        /// <summary>
        /// Read only when deserialize is called with useOverrideFile set. It is merged over
        /// config.json through AppConfig.merge and deleted once the merged result has been applied.
        /// </summary>
        private static string OverrideConfigPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/EVSATOR/Screen InStyle/config_update.json";
        /// <summary>
        /// Used for writing. Reads use File.ReadAllText's own encoding detection, which recognises
        /// the byte-order mark that Encoding.UTF8 writes.
        /// </summary>
        private static Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// Writes a ready-made AppConfig as indented JSON, replacing all of config.json. It returns
        /// false and logs when serialisation or the write throws. It touches no instance state.
        /// </summary>
        public static bool serializeAppConfig(AppConfig appConfig)
        {
            try
            {
                string json = JsonConvert.SerializeObject(appConfig, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(Path, json, Encoding);
                return true;
            }
            catch (System.Exception ex)
            {
                App.appController.logController.logger.Error("0", ex);
            }

            return false;
        }

        /// <summary>
        /// Reads config.json into an AppConfig without changing any controller state. The result is
        /// false and appConfig is null when the file is missing or unreadable, when its JSON is
        /// invalid, or when it deserialises to null, as an empty file or the literal null does.
        /// </summary>
        public static bool deserializeAppConfig(out AppConfig appConfig)
        {
            appConfig = null;
            if (File.Exists(Path))
            {
                try
                {
                    string text = File.ReadAllText(Path);
                    AppConfig appConfigClass = JsonConvert.DeserializeObject<AppConfig>(text);
                    if (appConfigClass != null)
                    {
                        appConfig = appConfigClass;
                        return true;
                    }
                }
                catch (System.Exception ex)
                {
                    App.appController.logController.logger.Error("0", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Local file read by deserializeHelp. Its top-level keys are two-letter language codes,
        /// each holding one URL per window key.
        /// </summary>
        private static string HelpPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/EVSATOR/Screen InStyle/help.json";

        /// <summary>
        /// Saves the live settings, never the Temp objects, by converting them with
        /// convertToAppConfig and overwriting config.json. Exceptions are logged and swallowed, so
        /// the caller cannot tell whether the file was written.
        /// </summary>
        public void serialize()
        {
            try
            {
                var config = convertToAppConfig(_autoColorModeConfig, _powerConfig, _multiMonitorSyncConfig, _circadianConfig, _hotkeyConfig, _serverSettingsConfig, _otherConfig, _myColorSettingConfig,
                    slicerConfig, mpuConfig, disabledMenusConfig);
                string json = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(Path, json, Encoding);
            }
            catch (System.Exception ex)
            {
                App.appController.logController.logger.Error("0", ex);
            }
        }

        /// <summary>
        /// Loads config.json into the live settings objects in place. Every group is reset to
        /// defaults first, so a missing or broken file leaves defaults rather than earlier values.
        /// Next the file is parsed and optionally merged with the override file. The result is
        /// converted, and each piece is passed to init on the existing objects. With
        /// useOverrideFile true and a readable override file, the merged result is written back and
        /// the override file is deleted, so the override applies once.
        /// </summary>
        public void deserialize(bool useOverrideFile = false)
        {
            _autoColorModeConfig.init();
            _powerConfig.init();
            _multiMonitorSyncConfig.init();
            _circadianConfig.init();
            _hotkeyConfig.init();
            _serverSettingsConfig.init();
            _otherConfig.init();
            _myColorSettingConfig.init();
            // The newer groups take a null argument for this reset, unlike the parameterless init
            // of the older groups.
            slicerConfig.init(null);
            mpuConfig.init(null);
            disabledMenusConfig.init(null);

            // With no config file, the else branch resets only the Temp objects. The live objects
            // already hold defaults from the calls above.
            if (File.Exists(Path))
            {
                try
                {
                    string text = File.ReadAllText(Path);
                    AppConfig appConfigClass = JsonConvert.DeserializeObject<AppConfig>(text);

                    // Becomes true only after a successful merge. An unreadable override file is
                    // logged and skipped, config.json still loads, and the override file stays on
                    // disk.
                    bool shouldApplyConfigAndDeleteOverrideFile = false;
                    if (useOverrideFile && File.Exists(OverrideConfigPath))
                    {
                        try
                        {
                            string overrideText = File.ReadAllText(OverrideConfigPath);
                            AppConfig overrideConfigClass = JsonConvert.DeserializeObject<AppConfig>(overrideText);
                            appConfigClass = appConfigClass.merge(overrideConfigClass);
                            shouldApplyConfigAndDeleteOverrideFile = true;
                        }
                        catch (System.Exception ex)
                        {
                            App.appController.logController.logger.Error("Failed to override configuration.", ex);
                        }
                    }

                    // A null record, for example from an empty file, applies nothing and logs
                    // nothing. The live objects keep the defaults set at the top.
                    if (appConfigClass != null)
                    {
                        var convertResult = convertFromAppConfig(appConfigClass);
                        var autoColorModeConfigClass = convertResult.Item1;
                        var powerConfigClass = convertResult.Item2;
                        var multiMonitorSyncConfigClass = convertResult.Item3;
                        var circadianConfigClass = convertResult.Item4;
                        var hotkeyConfigClass = convertResult.Item5;
                        var serverSettingsConfigClass = convertResult.Item6;
                        var otherConfigClass = convertResult.Item7;
                        var myColorSettingConfigClass = convertResult.Rest.Item1;
                        var slicerConfigClass = convertResult.Rest.Item2;
                        var mpuConfigClass = convertResult.Rest.Item3;
                        var disabledMenusConfigClass = convertResult.Rest.Item4;

                        // The loaded objects are handed to init on the existing fields rather than
                        // assigned to them, so references handed out earlier remain the ones the
                        // controller uses.
                        if (autoColorModeConfigClass != null)
                        {
                            _autoColorModeConfig.init(autoColorModeConfigClass);
                            _powerConfig.init(powerConfigClass);
                            _multiMonitorSyncConfig.init(multiMonitorSyncConfigClass);
                            _circadianConfig.init(circadianConfigClass);
                            _hotkeyConfig.init(hotkeyConfigClass);
                            _serverSettingsConfig.init(serverSettingsConfigClass);
                            _otherConfig.init(otherConfigClass);
                            _myColorSettingConfig.init(myColorSettingConfigClass);
                            slicerConfig.init(slicerConfigClass);
                            mpuConfig.init(mpuConfigClass);
                            disabledMenusConfig.init(disabledMenusConfigClass);

                            // The write-back runs before the compatibility check below. A value
                            // forced there is therefore not part of this write and reaches disk
                            // only at the next serialize.
                            if (shouldApplyConfigAndDeleteOverrideFile)
                            {
                                serialize();
                                File.Delete(OverrideConfigPath);
                            }

                            // Either group reporting compatibility mode in use forces the allow
                            // flag on in memory. For example, a stored false combined with a power
                            // config that uses compatibility mode ends as true.
                            if(_powerConfig.IsUseCompatibilityMode() || _hotkeyConfig.IsUseCompatibilityMode())
                            {
                                _otherConfig.allowUseCompatibilityMode = true;
                            }

                            // From here to the end of the branch, the code only logs the loaded
                            // values at debug level and changes no state.
                            App.appController.logController.logger.Debug("autoColorModeConfig.autoColorModeEnabled: " + _autoColorModeConfig.autoColorModeEnabled.ToString());
                            App.appController.logController.logger.Debug("autoColorModeConfig.registeredApps: ");
                            foreach (KeyValuePair<string, uint> pair in _autoColorModeConfig.registeredApps)
                            {
                                App.appController.logController.logger.Debug(pair.Key + ": " + pair.Value.ToString());
                            }
                            App.appController.logController.logger.Debug("autoColorModeConfig.defaultColorModeEnabled: " + _autoColorModeConfig.defaultColorModeEnabled.ToString());
                            App.appController.logController.logger.Debug("autoColorModeConfig.defaultColorMode: " + _autoColorModeConfig.defaultColorMode.ToString());

                            App.appController.logController.logger.Debug("powerConfig.monitorOffDesktopShortcut: " + _powerConfig.monitorOffDesktopShortcut.ToString());
                            App.appController.logController.logger.Debug("powerConfig.ecoViewSenseSync: " + _powerConfig.ecoViewSenseSync.ToString());
                            App.appController.logController.logger.Debug("powerConfig.powerButtonSync: " + _powerConfig.powerButtonSync.ToString());
                            App.appController.logController.logger.Debug("powerConfig.lockAfterMonitorOff: " + _powerConfig.lockAfterMonitorOff.ToString());

                            App.appController.logController.logger.Debug("multiMonitorSyncConfig.colorMode: " + _multiMonitorSyncConfig.colorMode.ToString());
                            App.appController.logController.logger.Debug("multiMonitorSyncConfig.brightness: " + _multiMonitorSyncConfig.brightness.ToString());
                            App.appController.logController.logger.Debug("multiMonitorSyncConfig.contrast: " + _multiMonitorSyncConfig.contrast.ToString());
                            App.appController.logController.logger.Debug("multiMonitorSyncConfig.colorTemperature: " + _multiMonitorSyncConfig.colorTemperature.ToString());
                            App.appController.logController.logger.Debug("multiMonitorSyncConfig.gamma: " + _multiMonitorSyncConfig.gamma.ToString());
                            App.appController.logController.logger.Debug("multiMonitorSyncConfig.autoEcoViewSync: " + _multiMonitorSyncConfig.autoEcoViewSync.ToString());

                            App.appController.logController.logger.Debug("circadianConfig.circadianEnabled: " + _circadianConfig.circadianEnabled.ToString());
                            App.appController.logController.logger.Debug("circadianConfig.maxTime: " + _circadianConfig.maxTime);
                            App.appController.logController.logger.Debug("circadianConfig.maxColorTemperature: " + _circadianConfig.maxColorTemperature.ToString());
                            App.appController.logController.logger.Debug("circadianConfig.minTime: " + _circadianConfig.minTime);
                            App.appController.logController.logger.Debug("circadianConfig.minColorTemperature: " + _circadianConfig.minColorTemperature.ToString());

                            App.appController.logController.logger.Debug("hotkeyConfig.hotkeyEnabled: " + _hotkeyConfig.hotkeyEnabled.ToString());

                            App.appController.logController.logger.Debug("serverSettingsConfig.serverConnectionEnabled: " + _serverSettingsConfig.serverConnectionEnabled.ToString());
                            App.appController.logController.logger.Debug("serverSettingsConfig.serverAddress: " + _serverSettingsConfig.serverAddress);

                            App.appController.logController.logger.Debug("otherConfig.skipMonitorInitialization: " + _otherConfig.skipMonitorInitialization.ToString());
                            App.appController.logController.logger.Debug("otherConfig.powerButtonSyncSignalOff: " + _otherConfig.powerButtonSyncSignalOff.ToString());
                            App.appController.logController.logger.Debug("otherConfig.powerStateNotificationSync: " + _otherConfig.powerStateNotificationSync.ToString());
                            App.appController.logController.logger.Debug("otherConfig.hideNoEdidMonitors: " + _otherConfig.hideNoEdidMonitors.ToString());
                            App.appController.logController.logger.Debug("otherConfig.automaticallyCheckForUpdates: " + _otherConfig.automaticallyCheckForUpdates.ToString());
                            App.appController.logController.logger.Debug("otherConfig.allowUseCompatibilityMode: " + _otherConfig.allowUseCompatibilityMode.ToString());

                            App.appController.logController.logger.Debug("myColorSettingConfig.serial: " + _myColorSettingConfig.serial);
                            App.appController.logController.logger.Debug("myColorSettingConfig.product: " + _myColorSettingConfig.product);
                            App.appController.logController.logger.Debug("myColorSettingConfig.usbPowerDelivery: " + _myColorSettingConfig.usbPowerDelivery.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.colorMode: " + _myColorSettingConfig.colorMode.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.brightness: " + _myColorSettingConfig.brightness.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.contrast: " + _myColorSettingConfig.contrast.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.colorTemperature: " + _myColorSettingConfig.colorTemperature.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.gamma: " + _myColorSettingConfig.gamma.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.rGain: " + _myColorSettingConfig.rGain.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.gGain: " + _myColorSettingConfig.gGain.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.bGain: " + _myColorSettingConfig.bGain.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.rMeasuredCandela: " + _myColorSettingConfig.rMeasuredCandela.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.gMeasuredCandela: " + _myColorSettingConfig.gMeasuredCandela.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.bMeasuredCandela: " + _myColorSettingConfig.bMeasuredCandela.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.maxGain: " + _myColorSettingConfig.maxGain.ToString());
                            App.appController.logController.logger.Debug("myColorSettingConfig.maxBrightness: " + _myColorSettingConfig.maxBrightness.ToString());

                            // Keeps the debug logging method as a delegate so that the following
                            // interpolated lines can call it briefly.
                            Action<object> apd = App.appController.logController.logger.Debug;
                            apd($"slicerConfig.IsEnabled {slicerConfig.IsEnabled}");
                            apd($"slicerConfig.Items {slicerConfig.Items}");
                            apd($"warpEnabled: {mpuConfig.WarpEnabled}");
                            apd($"smoothEnabled: {mpuConfig.SmoothEnabled}");
                            apd($"positionIndicatorEnabled: {mpuConfig.PositionIndicatorEnabled}");
                            apd($"disabledMenusConfig.Slicer {disabledMenusConfig.Slicer}");
                            apd($"disabledMenusConfig.MultiMonitorSync {disabledMenusConfig.MultiMonitorSync}");
                            apd($"disabledMenusConfig.MyColorSetting {disabledMenusConfig.MyColorSetting}");
                            apd($"disabledMenusConfig.AutoColorMode {disabledMenusConfig.AutoColorMode}");
                            apd($"disabledMenusConfig.Circadian {disabledMenusConfig.Circadian}");
                            apd($"disabledMenusConfig.Hotkey {disabledMenusConfig.Hotkey}");
                            apd($"disabledMenusConfig.PowerControl {disabledMenusConfig.PowerControl}");
                            apd($"disabledMenusConfig.ServerSetting {disabledMenusConfig.ServerSetting}");
                            apd($"disabledMenusConfig.WindowsGuide {disabledMenusConfig.WindowsGuide}");
                            apd($"disabledMenusConfig.ColorAdjustment {disabledMenusConfig.ColorAdjustment}");
                            apd($"disabledMenusConfig.AudioAndEcoView {disabledMenusConfig.VolumeAndEco}");
                        }
                        else
                        {
                            // The log entry carries only a code and no exception.
                            App.appController.logController.logger.Error("0");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure in reading, parsing, merging or converting is logged here. The
                    // Temp objects are then reset as well. The live objects hold the defaults from
                    // the top, or whatever init calls completed before the throw.
                    App.appController.logController.logger.Error("1", ex);

                    restoreDefault(SettingType.All);
                }
            }
            else
            {
                restoreDefault(SettingType.All);
            }
        }

        /// <summary>
        /// Resets only Temp objects, and neither the live settings nor config.json change here. All
        /// covers the six Temp groups. The groups without a Temp copy, and
        /// SettingType.MyColorSetting, which has no case, are left unchanged.
        /// </summary>
        public void restoreDefault(SettingType type)
        {
            App.appController.logController.logger.Debug("restoreDefault: " + type.ToString());
            switch (type)
            {
                case SettingType.All:
                    _autoColorModeConfigTemp.init();
                    _powerConfigTemp.init();
                    _multiMonitorSyncConfigTemp.init();
                    _circadianConfigTemp.init();
                    _hotkeyConfigTemp.init();
                    _serverSettingsConfigTemp.init();
                    break;
                case SettingType.AutoColorMode:
                    _autoColorModeConfigTemp.init();
                    break;
                case SettingType.Power:
                    _powerConfigTemp.init();
                    break;
                case SettingType.MultiMonitorSync:
                    _multiMonitorSyncConfigTemp.init();
                    break;
                case SettingType.Circadian:
                    _circadianConfigTemp.init();
                    break;
                case SettingType.Hotkey:
                    _hotkeyConfigTemp.init();
                    break;
                case SettingType.ServerSettings:
                    _serverSettingsConfigTemp.init();
                    break;
            }
        }

        /// <summary>
        /// Downloads the remote guide document with an Accept header for JSON. The body is returned
        /// only on HTTP 200. Any other status, a timeout or any exception yields string.Empty,
        /// which deserializeGuide treats as failure. A new client is created and disposed on each
        /// call.
        /// </summary>
        async Task<string> getAppJson()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Ten seconds. When the timeout expires, HttpClient throws a cancellation
                    // exception, which the general catch below logs.
                    client.Timeout = new TimeSpan(0, 0, 10);
                    var response = await client.GetAsync(GuidePath);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            return json;
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                App.appController.logController.logger.Error("0", ex);
            }
            catch (System.Exception ex)
            {
                App.appController.logController.logger.Error("0", ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Looks up one fixed key per window type under the given culture's object using a
        /// JSONPath. For culture "ja", the home entry is read from $.ja.home. Absent keys are
        /// skipped, so the dictionary holds only the entries found and may be empty. The culture
        /// string goes into the path as is.
        /// </summary>
        private Dictionary<WindowController.WindowType, string> deserializeHelpUrls(JObject o, string culture)
        {
            var helpUrls = new Dictionary<WindowController.WindowType, string>();

            var token = o.SelectToken("$." + culture + ".home");
            if (token != null) helpUrls[WindowController.WindowType.Home] = token.ToString();

            token = o.SelectToken("$." + culture + ".volumeAndEco");
            if (token != null) helpUrls[WindowController.WindowType.VolumeAndEco] = token.ToString();

            token = o.SelectToken("$." + culture + ".color");
            if (token != null) helpUrls[WindowController.WindowType.ColorAdjust] = token.ToString();

            token = o.SelectToken("$." + culture + ".screenLayout");
            if (token != null) helpUrls[WindowController.WindowType.Slicer] = token.ToString();

            token = o.SelectToken("$." + culture + ".mousePointerUtility");
            if (token != null) helpUrls[WindowController.WindowType.MousePointerUtility] = token.ToString();

            token = o.SelectToken("$." + culture + ".myColor");
            if (token != null) helpUrls[WindowController.WindowType.MyColorSetting] = token.ToString();
          
            token = o.SelectToken("$." + culture + ".multiMonitorSync");
            if (token != null) helpUrls[WindowController.WindowType.MultiMonitorSync] = token.ToString();
            
            token = o.SelectToken("$." + culture + ".autoColorMode");
            if (token != null) helpUrls[WindowController.WindowType.AutoColorMode] = token.ToString();

            token = o.SelectToken("$." + culture + ".circadian");
            if (token != null) helpUrls[WindowController.WindowType.Circadian] = token.ToString();
            
            token = o.SelectToken("$." + culture + ".hotkey");
            if (token != null) helpUrls[WindowController.WindowType.Hotkey] = token.ToString();

            token = o.SelectToken("$." + culture + ".hotkeyMultiWindowLayoutSelect");
            if (token != null) helpUrls[WindowController.WindowType.HotkeyMultiWindowLayoutSelect] = token.ToString();

            token = o.SelectToken("$." + culture + ".hotkeyMultiWindowLayout");
            if (token != null) helpUrls[WindowController.WindowType.HotkeyMultiWindowLayout] = token.ToString();

            token = o.SelectToken("$." + culture + ".power");
            if (token != null) helpUrls[WindowController.WindowType.Power] = token.ToString();

            token = o.SelectToken("$." + culture + ".serverSettings");
            if (token != null) helpUrls[WindowController.WindowType.ServerSettings] = token.ToString();

            token = o.SelectToken("$." + culture + ".windowsGuide");
            if (token != null) helpUrls[WindowController.WindowType.WindowsGuide] = token.ToString();

            token = o.SelectToken("$." + culture + ".version");
            if (token != null) helpUrls[WindowController.WindowType.Version] = token.ToString();

            return helpUrls;
        }

        /// <summary>
        /// Starts the download and returns at once, leaving _guideUrl empty until the continuation
        /// sets it. The continuation first reads $.en.windowsGuide. When the culture's language is
        /// not English and the document has an entry for it, that entry overwrites the English one.
        /// The continuation then calls lambda in every outcome, including a failed download or
        /// unparsable JSON. lambda runs on whatever thread runs the continuation.
        /// </summary>
        public void deserializeGuide(Action lambda)
        {
            _guideUrl = string.Empty;

            getAppJson().ContinueWith((task) =>
            {
                // getAppJson catches its own exceptions and reports failure as an empty string,
                // which is why the empty-string test is the real failure check.
                if (!task.IsFaulted && task.Result != string.Empty)
                {
                    var text = task.Result;
                    App.appController.logController.logger.Debug("deserializeGuide: " + text);
                    try
                    {
                        var o = JObject.Parse(text);
                        if (o != null)
                        {
                            var token = o.SelectToken("$.en.windowsGuide");
                            if (token != null)
                            {
                                _guideUrl = token.ToString();
                            }
                            // For a "de" culture, the English URL is taken first and replaced by
                            // $.de.windowsGuide only if the document has that entry. Otherwise the
                            // English URL stays.
                            CultureInfo currentCulture = CultureInfo.CurrentCulture;
                            var culture = currentCulture.TwoLetterISOLanguageName;
                            App.appController.logController.logger.Debug("currentCulture: " + culture);

                            if (culture != "en")
                            {
                                token = o.SelectToken("$." + culture + ".windowsGuide");
                                if (token != null)
                                {
                                    _guideUrl = token.ToString();
                                }
                            }
                            App.appController.logController.logger.Debug("guideUrl: " + _guideUrl);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        App.appController.logController.logger.Error("0",ex);
                    }

                }
                else
                {
                    App.appController.logController.logger.Error("1");
                }

                // The callback is optional, and a null value simply skips the call.
                if (lambda != null)
                {
                    lambda();
                }
            });
        }

        /// <summary>
        /// Reads help.json and fills helpUrls for the current culture. English entries load first.
        /// For another language, that language's entries replace the English dictionary as a whole
        /// when at least one is found, so keys missing in that language are not filled from
        /// English. Returns true when the final dictionary has entries, and false when the file is
        /// missing, unreadable or not valid JSON.
        /// </summary>
        public bool deserializeHelp()
        {
            // The old dictionary is emptied before it is replaced, so a failed read leaves
            // helpUrls empty.
            _helpUrls.Clear();

            if (File.Exists(HelpPath))
            {
                try
                {
                    string text = File.ReadAllText(HelpPath);
                    var o = JObject.Parse(text);
                    if (o != null)
                    {
                        _helpUrls = deserializeHelpUrls(o, "en");

                        CultureInfo currentCulture = CultureInfo.CurrentCulture;
                        var culture = currentCulture.TwoLetterISOLanguageName;
                        App.appController.logController.logger.Debug("currentCulture: " + culture);

                        if (culture != "en")
                        {
                            var urls = deserializeHelpUrls(o, culture);
                            // If help.json has five English keys and only "home" under "fr", a
                            // French culture ends with just the French home URL.
                            if (urls.Count > 0)
                            {
                                _helpUrls = urls;
                            }
                        }

                        foreach (var pair in _helpUrls)
                        {
                            App.appController.logController.logger.Debug(pair.Key.ToString() + ": " + pair.Value);
                        }

                        // A file whose language objects contain none of the looked-up keys gives
                        // an empty dictionary and false.
                        return _helpUrls.Count > 0;
                    }
                }
                catch (System.Exception ex)
                {
                    App.appController.logController.logger.Error("0", ex);
                }
            }

            return false;
        }

    }
}
