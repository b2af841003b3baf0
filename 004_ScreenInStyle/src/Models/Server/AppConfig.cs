/*
 * Holds one complete set of application settings in which every value is nullable, so a missing
 * setting (null) can be told apart from a real false, zero or empty value. The parameterless
 * constructor starts with everything unset, and the copy constructor copies another instance
 * member by member. merge lays a partial "delta" over a copy of this instance and returns that
 * copy, leaving this instance untouched at the top level. The firmware-update sub-object is cloned
 * and merged property by property, while lists, the dictionary and other objects are carried over
 * as shared references. CentrallyManagedFirmwareUpdateConfig gives its four properties fixed
 * camelCase JSON names through Newtonsoft attributes.
 */
using Newtonsoft.Json;
using ScreenInStyle.Models.Common;
using ScreenInStyle.Models.Settings;
using System.Collections.Generic;

namespace ScreenInStyle.Models.Server
{
    /// <summary>
    /// Each property has the same life cycle: null means "not specified". merge only takes a delta
    /// value when it is not null, so a delta cannot reset a setting back to null. An instance made
    /// with new AppConfig() is therefore a valid delta that changes nothing.
    /// </summary>
    public class AppConfig
    {
        public bool? autoColorModeEnabled { get; set; }
        /// <summary>
        /// Keyed by string with an int per entry. merge swaps the whole dictionary when the delta
        /// has one and never merges it key by key. For example, a delta dictionary with one entry
        /// replaces a current one that has five entries.
        /// </summary>
        public Dictionary<string, int> autoColorModeRegisteredApps { get; set; }
        public bool? autoColorModeDefaultColorModeEnabled { get; set; }
        public int? autoColorModeDefaultColorMode { get; set; }
        /// <summary>
        /// Any bool? here can hold three states. A delta that carries false is a real value and
        /// overrides a current true.
        /// </summary>
        public bool? monitorOffDesktopShortcut { get; set; }

        public bool? ecoViewSenseSync { get; set; }
        public bool? powerButtonSync { get; set; }
        public bool? lockAfterMonitorOff { get; set; }
        /// <summary>
        /// The three timers are plain int? values with no range check in this class. A delta value
        /// of 0 counts as set and overrides, because only null is skipped.
        /// </summary>
        public int? monitorOffTimer { get; set; }
        public int? lockTimer { get; set; }
        public int? sleepTimer { get; set; }

        public bool? multiMonitorSyncColorMode { get; set; }
        public bool? multiMonitorSyncBrightness { get; set; }
        public bool? multiMonitorSyncContrast { get; set; }
        public bool? multiMonitorSyncTemperature { get; set; }
        public bool? multiMonitorSyncGamma { get; set; }

        public bool? autoEcoViewSync { get; set; }

        public bool? circadianEnabled { get; set; }
        /// <summary>
        /// The circadian times are kept as strings, and this class does not parse or check them.
        /// merge takes any non-null string as given, so any format check has to happen where they
        /// are read.
        /// </summary>
        public string circadianMaxTime { get; set; }
        public int? circadianMaxTemperature { get; set; }
        public string circadianMinTime { get; set; }
        public int? circadianMinTemperature { get; set; }

        public bool? hotkeyEnabled { get; set; }
        /// <summary>
        /// A delta list replaces the current list as a whole, with no merging of items. A non-null
        /// but empty list in a delta clears all actions, which is the only way a delta can empty a
        /// collection.
        /// </summary>
        public List<HotkeyAction> hotkeyActions { get; set; }

        public bool? serverConnectionEnabled { get; set; }
        public string serverAddress { get; set; }

        public bool? skipMonitorInitialization { get; set; }
        public bool? powerButtonSyncSignalOff { get; set; }
        public bool? powerStateNotificationSync { get; set; }
        public bool? hideNoEdidMonitors { get; set; }
        public bool? automaticallyCheckForUpdates { get; set; }
        public bool? allowUseCompatibilityMode { get; set; }

        public bool? myColorSettingEnabled { get; set; }
        public bool? myColorSettingAutoApply { get; set; }
        public string myColorSettingSerial { get; set; }
        public string myColorSettingProduct { get; set; }
        /// <summary>
        /// The personal colour values mix uint? and double? (contrast, gamma and the measured
        /// candela values are double). merge treats them all the same way and only checks HasValue,
        /// so a delta of 0 or 0.0 overrides.
        /// </summary>
        public uint? myColorSettingUsbPowerDelivery { get; set; }
        public uint? myColorSettingColorMode { get; set; }
        public uint? myColorSettingBrightness { get; set; }
        public double? myColorSettingContrast { get; set; }
        public uint? myColorSettingTemperature { get; set; }
        public double? myColorSettingGamma { get; set; }
        public uint? myColorSettingRGain { get; set; }
        public uint? myColorSettingGGain { get; set; }
        public uint? myColorSettingBGain { get; set; }
        public double? myColorSettingRMeasuredCandela { get; set; }
        public double? myColorSettingGMeasuredCandela { get; set; }
        public double? myColorSettingBMeasuredCandela { get; set; }
        public uint? myColorSettingmaxGain { get; set; }
        public uint? myColorSettingmaxBrightness { get; set; }
        /// <summary>
        /// This is an object reference that is copied and merged by reference. It is replaced only
        /// when the delta has a non-null instance.
        /// </summary>
        public AutoEcoViewSettings myColorSettingAutoEcoViewSettings { get; set; }

        /// <summary>
        /// This list holds items through the ILayout interface, so the list itself holds no
        /// concrete type. Like the other collections, it is shared between copies and replaced as a
        /// whole by merge.
        /// </summary>
        public List<ILayout> screenLayoutCustomLayouts { get; set; }
        public bool? screenLayoutEnabled { get; set; }
        public List<SlicerConfigItem> screenLayoutSettings { get; set; }
        public bool? screenLayoutRightClickControlEnabled { get; set; }

        public bool? mpuWarpEnabled { get; set; }
        public bool? mpuSmoothEnabled { get; set; }
        public bool? mpuPointerIndicatorEnabled { get; set; }

        public bool? disableMenuScreenLayout { get; set; }
        public bool? disableMenuMultiMonitorSync { get; set; }
        public bool? disableMenuMyColorSetting { get; set; }
        public bool? disableMenuAutoColorMode { get; set; }
        public bool? disableMenuCircadian { get; set; }
        public bool? disableMenuHotkey { get; set; }
        public bool? disableMenuPowerControl { get; set; }
        public bool? disableMenuServerSetting { get; set; }
        public bool? disableMenuWindowsGuide { get; set; }
        public bool? disableMenuColorAdjustment { get; set; }
        public bool? disableMenuVolumeAndEcoView { get; set; }
        public bool? disableMenuMousePointerTools { get; set; }
        /// <summary>
        /// This is the only member whose inner properties are merged one by one and that is cloned
        /// rather than shared on copy. See CloneCentrallyManagedFirmwareUpdateConfig and
        /// MergeCentrallyManagedFirmwareUpdateConfig.
        /// </summary>
        public CentrallyManagedFirmwareUpdateConfig centrallyManagedFirmwareUpdate { get; set; }

        /// <summary>
        /// Produces a fully unset configuration by calling init(). Used as a merge delta, this
        /// yields a copy equal to the base.
        /// </summary>
        public AppConfig()
        {
            this.init();
        }

        /// <summary>
        /// Copies another configuration through init(AppConfig). appConfig must not be null,
        /// because its members are read straight away and a null argument throws
        /// NullReferenceException.
        /// </summary>
        public AppConfig(AppConfig appConfig)
        {
            this.init(appConfig);
        }

        /// <summary>
        /// Sets every setting to null, including the firmware-update object. It can also be called
        /// on an existing instance to discard all its settings at once. Any member added to the
        /// class must also be added here, in init(AppConfig) and in merge, or it will be left out
        /// of resets, copies or merges.
        /// </summary>
        public void init()
        {
            this.autoColorModeEnabled = null;
            this.autoColorModeRegisteredApps = null;
            this.autoColorModeDefaultColorModeEnabled = null;
            this.autoColorModeDefaultColorMode = null;
            this.monitorOffDesktopShortcut = null;

            this.ecoViewSenseSync = null;
            this.powerButtonSync = null;
            this.lockAfterMonitorOff = null;
            this.monitorOffTimer = null;
            this.lockTimer = null;
            this.sleepTimer = null;

            this.multiMonitorSyncColorMode = null;
            this.multiMonitorSyncBrightness = null;
            this.multiMonitorSyncContrast = null;
            this.multiMonitorSyncTemperature = null;
            this.multiMonitorSyncGamma = null;

            this.autoEcoViewSync = null;

            this.circadianEnabled = null;
            this.circadianMaxTime = null;
            this.circadianMaxTemperature = null;
            this.circadianMinTime = null;
            this.circadianMinTemperature = null;

            this.hotkeyEnabled = null;
            this.hotkeyActions = null;

            this.serverConnectionEnabled = null;
            this.serverAddress = null;

            this.skipMonitorInitialization = null;
            this.powerButtonSyncSignalOff = null;
            this.powerStateNotificationSync = null;
            this.hideNoEdidMonitors = null;
            this.automaticallyCheckForUpdates = null;
            this.allowUseCompatibilityMode = null;

            this.myColorSettingEnabled = null;
            this.myColorSettingAutoApply = null;
            this.myColorSettingSerial = null;
            this.myColorSettingProduct = null;
            this.myColorSettingUsbPowerDelivery = null;
            this.myColorSettingColorMode = null;
            this.myColorSettingBrightness = null;
            this.myColorSettingContrast = null;
            this.myColorSettingTemperature = null;
            this.myColorSettingGamma = null;
            this.myColorSettingRGain = null;
            this.myColorSettingGGain = null;
            this.myColorSettingBGain = null;
            this.myColorSettingRMeasuredCandela = null;
            this.myColorSettingGMeasuredCandela = null;
            this.myColorSettingBMeasuredCandela = null;
            this.myColorSettingmaxGain = null;
            this.myColorSettingmaxBrightness = null;
            this.myColorSettingAutoEcoViewSettings = null;

            this.screenLayoutCustomLayouts = null;
            this.screenLayoutEnabled = null;
            this.screenLayoutSettings = null;
            this.screenLayoutRightClickControlEnabled = null;

            this.mpuWarpEnabled = null;
            this.mpuSmoothEnabled = null;
            this.mpuPointerIndicatorEnabled = null;

            this.disableMenuScreenLayout = null;
            this.disableMenuMultiMonitorSync = null;
            this.disableMenuMyColorSetting = null;
            this.disableMenuAutoColorMode = null;
            this.disableMenuCircadian = null;
            this.disableMenuHotkey = null;
            this.disableMenuPowerControl = null;
            this.disableMenuServerSetting = null;
            this.disableMenuWindowsGuide = null;
            this.disableMenuColorAdjustment = null;
            this.disableMenuVolumeAndEcoView = null;
            this.disableMenuMousePointerTools = null;
            this.centrallyManagedFirmwareUpdate = null;
        }

        /// <summary>
        /// Overwrites every member of this instance with the values from appConfig. Value-type
        /// nullables and strings carry over their values. The dictionary, the lists and
        /// myColorSettingAutoEcoViewSettings are shared as references, so changing a list through
        /// the copy also changes it in the source. The firmware-update config is the one exception
        /// and is cloned.
        /// </summary>
        public void init(AppConfig appConfig)
        {
            this.autoColorModeEnabled = appConfig.autoColorModeEnabled;
            // Only the dictionary reference is copied here, so adding a registered app through
            // either instance shows up in both.
            this.autoColorModeRegisteredApps = appConfig.autoColorModeRegisteredApps;
            this.autoColorModeDefaultColorModeEnabled = appConfig.autoColorModeDefaultColorModeEnabled;
            this.autoColorModeDefaultColorMode = appConfig.autoColorModeDefaultColorMode;
            this.monitorOffDesktopShortcut = appConfig.monitorOffDesktopShortcut;

            this.ecoViewSenseSync = appConfig.ecoViewSenseSync;
            this.powerButtonSync = appConfig.powerButtonSync;
            this.lockAfterMonitorOff = appConfig.lockAfterMonitorOff;
            this.monitorOffTimer = appConfig.monitorOffTimer;
            this.lockTimer = appConfig.lockTimer;
            this.sleepTimer = appConfig.sleepTimer;

            this.multiMonitorSyncColorMode = appConfig.multiMonitorSyncColorMode;
            this.multiMonitorSyncBrightness = appConfig.multiMonitorSyncBrightness;
            this.multiMonitorSyncContrast = appConfig.multiMonitorSyncContrast;
            this.multiMonitorSyncTemperature = appConfig.multiMonitorSyncTemperature;
            this.multiMonitorSyncGamma = appConfig.multiMonitorSyncGamma;

            this.autoEcoViewSync = appConfig.autoEcoViewSync;

            this.circadianEnabled = appConfig.circadianEnabled;
            this.circadianMaxTime = appConfig.circadianMaxTime;
            this.circadianMaxTemperature = appConfig.circadianMaxTemperature;
            this.circadianMinTime = appConfig.circadianMinTime;
            this.circadianMinTemperature = appConfig.circadianMinTemperature;

            this.hotkeyEnabled = appConfig.hotkeyEnabled;
            // The hotkey action list is shared with the source, in the same way as the other list
            // members below.
            this.hotkeyActions = appConfig.hotkeyActions;

            this.serverConnectionEnabled = appConfig.serverConnectionEnabled;
            this.serverAddress = appConfig.serverAddress;

            this.skipMonitorInitialization = appConfig.skipMonitorInitialization;
            this.powerButtonSyncSignalOff = appConfig.powerButtonSyncSignalOff;
            this.powerStateNotificationSync = appConfig.powerStateNotificationSync;
            this.hideNoEdidMonitors = appConfig.hideNoEdidMonitors;
            this.automaticallyCheckForUpdates = appConfig.automaticallyCheckForUpdates;
            this.allowUseCompatibilityMode = appConfig.allowUseCompatibilityMode;

            this.myColorSettingEnabled = appConfig.myColorSettingEnabled;
            this.myColorSettingAutoApply = appConfig.myColorSettingAutoApply;
            this.myColorSettingSerial = appConfig.myColorSettingSerial;
            this.myColorSettingProduct = appConfig.myColorSettingProduct;
            this.myColorSettingUsbPowerDelivery = appConfig.myColorSettingUsbPowerDelivery;
            this.myColorSettingColorMode = appConfig.myColorSettingColorMode;
            this.myColorSettingBrightness = appConfig.myColorSettingBrightness;
            this.myColorSettingContrast = appConfig.myColorSettingContrast;
            this.myColorSettingTemperature = appConfig.myColorSettingTemperature;
            this.myColorSettingGamma = appConfig.myColorSettingGamma;
            this.myColorSettingRGain = appConfig.myColorSettingRGain;
            this.myColorSettingGGain = appConfig.myColorSettingGGain;
            this.myColorSettingBGain = appConfig.myColorSettingBGain;
            this.myColorSettingRMeasuredCandela = appConfig.myColorSettingRMeasuredCandela;
            this.myColorSettingGMeasuredCandela = appConfig.myColorSettingGMeasuredCandela;
            this.myColorSettingBMeasuredCandela = appConfig.myColorSettingBMeasuredCandela;
            this.myColorSettingmaxGain = appConfig.myColorSettingmaxGain;
            this.myColorSettingmaxBrightness = appConfig.myColorSettingmaxBrightness;
            // This assignment carries the reference over as is, with no clone.
            this.myColorSettingAutoEcoViewSettings = appConfig.myColorSettingAutoEcoViewSettings;

            // Both screen-layout lists are shared with the source rather than copied.
            this.screenLayoutCustomLayouts = appConfig.screenLayoutCustomLayouts;
            this.screenLayoutEnabled = appConfig.screenLayoutEnabled;
            this.screenLayoutSettings = appConfig.screenLayoutSettings;
            this.screenLayoutRightClickControlEnabled = appConfig.screenLayoutRightClickControlEnabled;

            this.mpuWarpEnabled = appConfig.mpuWarpEnabled;
            this.mpuSmoothEnabled = appConfig.mpuSmoothEnabled;
            this.mpuPointerIndicatorEnabled = appConfig.mpuPointerIndicatorEnabled;

            this.disableMenuScreenLayout = appConfig.disableMenuScreenLayout;
            this.disableMenuMultiMonitorSync = appConfig.disableMenuMultiMonitorSync;
            this.disableMenuMyColorSetting = appConfig.disableMenuMyColorSetting;
            this.disableMenuAutoColorMode = appConfig.disableMenuAutoColorMode;
            this.disableMenuCircadian = appConfig.disableMenuCircadian;
            this.disableMenuHotkey = appConfig.disableMenuHotkey;
            this.disableMenuPowerControl = appConfig.disableMenuPowerControl;
            this.disableMenuServerSetting = appConfig.disableMenuServerSetting;
            this.disableMenuWindowsGuide = appConfig.disableMenuWindowsGuide;
            this.disableMenuColorAdjustment = appConfig.disableMenuColorAdjustment;
            this.disableMenuVolumeAndEcoView = appConfig.disableMenuVolumeAndEcoView;
            this.disableMenuMousePointerTools = appConfig.disableMenuMousePointerTools;
            // Cloning here means that changing a property such as Enabled on the copy's firmware
            // config does not also change it on the source's object. A null source value stays
            // null.
            this.centrallyManagedFirmwareUpdate = CloneCentrallyManagedFirmwareUpdateConfig(appConfig.centrallyManagedFirmwareUpdate);
        }

        /// <summary>
        /// Returns a new configuration in which each setting takes the delta's value if the delta
        /// has one, and otherwise keeps this instance's value. For example, if this has
        /// monitorOffTimer = 300 and hotkeyEnabled = true, and the delta has monitorOffTimer = null
        /// and hotkeyEnabled = false, the result has monitorOffTimer = 300 and hotkeyEnabled =
        /// false. delta must not be null, since its members are read without a check. Collections
        /// from the delta are placed into the result by reference.
        /// </summary>
        public AppConfig merge(AppConfig delta)
        {
            // Starting from a copy keeps this instance unchanged, so the caller can keep the old
            // configuration and the merged one side by side.
            AppConfig merged = new AppConfig(this);

            // Value-type settings are checked with HasValue and reference-type settings with !=
            // null. In both cases only "absent" is skipped, so false, 0 and empty collections all
            // override.
            if (delta.autoColorModeEnabled.HasValue) {
                merged.autoColorModeEnabled = delta.autoColorModeEnabled;
            }
            // The delta's dictionary replaces the current one completely, so entries that appear
            // only in the current dictionary are lost.
            if (delta.autoColorModeRegisteredApps != null) {
                merged.autoColorModeRegisteredApps = delta.autoColorModeRegisteredApps;
            }
            if (delta.autoColorModeDefaultColorModeEnabled.HasValue) {
                merged.autoColorModeDefaultColorModeEnabled = delta.autoColorModeDefaultColorModeEnabled;
            }
            if (delta.autoColorModeDefaultColorMode.HasValue) {
                merged.autoColorModeDefaultColorMode = delta.autoColorModeDefaultColorMode;
            }
            if (delta.monitorOffDesktopShortcut.HasValue) {
                merged.monitorOffDesktopShortcut = delta.monitorOffDesktopShortcut;
            }

            if (delta.ecoViewSenseSync.HasValue) {
                merged.ecoViewSenseSync = delta.ecoViewSenseSync;
            }
            if (delta.powerButtonSync.HasValue) {
                merged.powerButtonSync = delta.powerButtonSync;
            }
            if (delta.lockAfterMonitorOff.HasValue) {
                merged.lockAfterMonitorOff = delta.lockAfterMonitorOff;
            }
            // The timer values are copied exactly as given, with no check that they are consistent
            // with each other (for example, that the lock timer is not shorter than the
            // monitor-off timer).
            if (delta.monitorOffTimer.HasValue) {
                merged.monitorOffTimer = delta.monitorOffTimer;
            }
            if (delta.lockTimer.HasValue) {
                merged.lockTimer = delta.lockTimer;
            }
            if (delta.sleepTimer.HasValue) {
                merged.sleepTimer = delta.sleepTimer;
            }

            if (delta.multiMonitorSyncColorMode.HasValue) {
                merged.multiMonitorSyncColorMode = delta.multiMonitorSyncColorMode;
            }
            if (delta.multiMonitorSyncBrightness.HasValue) {
                merged.multiMonitorSyncBrightness = delta.multiMonitorSyncBrightness;
            }
            if (delta.multiMonitorSyncContrast.HasValue) {
                merged.multiMonitorSyncContrast = delta.multiMonitorSyncContrast;
            }
            if (delta.multiMonitorSyncTemperature.HasValue) {
                merged.multiMonitorSyncTemperature = delta.multiMonitorSyncTemperature;
            }
            if (delta.multiMonitorSyncGamma.HasValue) {
                merged.multiMonitorSyncGamma = delta.multiMonitorSyncGamma;
            }

            if (delta.autoEcoViewSync.HasValue) {
                merged.autoEcoViewSync = delta.autoEcoViewSync;
            }

            if (delta.circadianEnabled.HasValue) {
                merged.circadianEnabled = delta.circadianEnabled;
            }
            // A non-null time string overrides the current one without being checked. Max and min
            // times are merged separately, so a delta can change just one end of the range.
            if (delta.circadianMaxTime != null) {
                merged.circadianMaxTime = delta.circadianMaxTime;
            }
            if (delta.circadianMaxTemperature.HasValue) {
                merged.circadianMaxTemperature = delta.circadianMaxTemperature;
            }
            if (delta.circadianMinTime != null) {
                merged.circadianMinTime = delta.circadianMinTime;
            }
            if (delta.circadianMinTemperature.HasValue) {
                merged.circadianMinTemperature = delta.circadianMinTemperature;
            }

            if (delta.hotkeyEnabled.HasValue) {
                merged.hotkeyEnabled = delta.hotkeyEnabled;
            }
            // If the delta carries an action list, it becomes the result's list, and the result
            // then shares it with the delta.
            if (delta.hotkeyActions != null) {
                merged.hotkeyActions = delta.hotkeyActions;
            }

            if (delta.serverConnectionEnabled.HasValue) {
                merged.serverConnectionEnabled = delta.serverConnectionEnabled;
            }
            // The server address is taken as given whenever it is non-null, without any format
            // check.
            if (delta.serverAddress != null) {
                merged.serverAddress = delta.serverAddress;
            }

            if (delta.skipMonitorInitialization.HasValue) {
                merged.skipMonitorInitialization = delta.skipMonitorInitialization;
            }
            if (delta.powerButtonSyncSignalOff.HasValue) {
                merged.powerButtonSyncSignalOff = delta.powerButtonSyncSignalOff;
            }
            if (delta.powerStateNotificationSync.HasValue) {
                merged.powerStateNotificationSync = delta.powerStateNotificationSync;
            }
            if (delta.hideNoEdidMonitors.HasValue) {
                merged.hideNoEdidMonitors = delta.hideNoEdidMonitors;
            }
            if (delta.automaticallyCheckForUpdates.HasValue) {
                merged.automaticallyCheckForUpdates = delta.automaticallyCheckForUpdates;
            }
            if (delta.allowUseCompatibilityMode.HasValue) {
                merged.allowUseCompatibilityMode = delta.allowUseCompatibilityMode;
            }

            if (delta.myColorSettingEnabled.HasValue) {
                merged.myColorSettingEnabled = delta.myColorSettingEnabled;
            }
            if (delta.myColorSettingAutoApply.HasValue) {
                merged.myColorSettingAutoApply = delta.myColorSettingAutoApply;
            }
            // Serial and product are merged as independent strings, so a delta can change one
            // without the other.
            if (delta.myColorSettingSerial != null) {
                merged.myColorSettingSerial = delta.myColorSettingSerial;
            }
            if (delta.myColorSettingProduct != null) {
                merged.myColorSettingProduct = delta.myColorSettingProduct;
            }
            if (delta.myColorSettingUsbPowerDelivery.HasValue) {
                merged.myColorSettingUsbPowerDelivery = delta.myColorSettingUsbPowerDelivery;
            }
            if (delta.myColorSettingColorMode.HasValue) {
                merged.myColorSettingColorMode = delta.myColorSettingColorMode;
            }
            if (delta.myColorSettingBrightness.HasValue) {
                merged.myColorSettingBrightness = delta.myColorSettingBrightness;
            }
            if (delta.myColorSettingContrast.HasValue) {
                merged.myColorSettingContrast = delta.myColorSettingContrast;
            }
            if (delta.myColorSettingTemperature.HasValue) {
                merged.myColorSettingTemperature = delta.myColorSettingTemperature;
            }
            if (delta.myColorSettingGamma.HasValue) {
                merged.myColorSettingGamma = delta.myColorSettingGamma;
            }
            if (delta.myColorSettingRGain.HasValue) {
                merged.myColorSettingRGain = delta.myColorSettingRGain;
            }
            if (delta.myColorSettingGGain.HasValue) {
                merged.myColorSettingGGain = delta.myColorSettingGGain;
            }
            if (delta.myColorSettingBGain.HasValue) {
                merged.myColorSettingBGain = delta.myColorSettingBGain;
            }
            if (delta.myColorSettingRMeasuredCandela.HasValue) {
                merged.myColorSettingRMeasuredCandela = delta.myColorSettingRMeasuredCandela;
            }
            if (delta.myColorSettingGMeasuredCandela.HasValue) {
                merged.myColorSettingGMeasuredCandela = delta.myColorSettingGMeasuredCandela;
            }
            if (delta.myColorSettingBMeasuredCandela.HasValue) {
                merged.myColorSettingBMeasuredCandela = delta.myColorSettingBMeasuredCandela;
            }
            if (delta.myColorSettingmaxGain.HasValue) {
                merged.myColorSettingmaxGain = delta.myColorSettingmaxGain;
            }
            if (delta.myColorSettingmaxBrightness.HasValue) {
                merged.myColorSettingmaxBrightness = delta.myColorSettingmaxBrightness;
            }
            // The delta's object replaces the current one as a whole, with no merging of its inner
            // fields.
            if (delta.myColorSettingAutoEcoViewSettings != null) {
                merged.myColorSettingAutoEcoViewSettings = delta.myColorSettingAutoEcoViewSettings;
            }

            // This replaces the whole list of custom layouts, in the same way as the hotkey action
            // list.
            if (delta.screenLayoutCustomLayouts != null) {
                merged.screenLayoutCustomLayouts = delta.screenLayoutCustomLayouts;
            }
            if (delta.screenLayoutEnabled.HasValue) {
                merged.screenLayoutEnabled = delta.screenLayoutEnabled;
            }
            // The layout settings list is likewise replaced as a whole rather than merged item by
            // item.
            if (delta.screenLayoutSettings != null) {
                merged.screenLayoutSettings = delta.screenLayoutSettings;
            }
            if (delta.screenLayoutRightClickControlEnabled.HasValue) {
                merged.screenLayoutRightClickControlEnabled = delta.screenLayoutRightClickControlEnabled;
            }

            if (delta.mpuWarpEnabled.HasValue) {
                merged.mpuWarpEnabled = delta.mpuWarpEnabled;
            }
            if (delta.mpuSmoothEnabled.HasValue) {
                merged.mpuSmoothEnabled = delta.mpuSmoothEnabled;
            }
            if (delta.mpuPointerIndicatorEnabled.HasValue) {
                merged.mpuPointerIndicatorEnabled = delta.mpuPointerIndicatorEnabled;
            }

            // Each disableMenu flag is merged on its own. A delta that sets one flag leaves all
            // the others as they are in the base.
            if (delta.disableMenuScreenLayout.HasValue) {
                merged.disableMenuScreenLayout = delta.disableMenuScreenLayout;
            }
            if (delta.disableMenuMultiMonitorSync.HasValue) {
                merged.disableMenuMultiMonitorSync = delta.disableMenuMultiMonitorSync;
            }
            if (delta.disableMenuMyColorSetting.HasValue) {
                merged.disableMenuMyColorSetting = delta.disableMenuMyColorSetting;
            }
            if (delta.disableMenuAutoColorMode.HasValue) {
                merged.disableMenuAutoColorMode = delta.disableMenuAutoColorMode;
            }
            if (delta.disableMenuCircadian.HasValue) {
                merged.disableMenuCircadian = delta.disableMenuCircadian;
            }
            if (delta.disableMenuHotkey.HasValue) {
                merged.disableMenuHotkey = delta.disableMenuHotkey;
            }
            if (delta.disableMenuPowerControl.HasValue) {
                merged.disableMenuPowerControl = delta.disableMenuPowerControl;
            }
            if (delta.disableMenuServerSetting.HasValue) {
                merged.disableMenuServerSetting = delta.disableMenuServerSetting;
            }
            if (delta.disableMenuWindowsGuide.HasValue) {
                merged.disableMenuWindowsGuide = delta.disableMenuWindowsGuide;
            }
            if (delta.disableMenuColorAdjustment.HasValue) {
                merged.disableMenuColorAdjustment = delta.disableMenuColorAdjustment;
            }
            if (delta.disableMenuVolumeAndEcoView.HasValue) {
                merged.disableMenuVolumeAndEcoView = delta.disableMenuVolumeAndEcoView;
            }
            if (delta.disableMenuMousePointerTools.HasValue) {
                merged.disableMenuMousePointerTools = delta.disableMenuMousePointerTools;
            }
            // Here the two firmware configs are merged property by property instead of one
            // replacing the other. merged.centrallyManagedFirmwareUpdate already holds the clone
            // made by the copy constructor, or null if the base had none. The null check on the
            // delta meets the helper's need for a non-null delta.
            if (delta.centrallyManagedFirmwareUpdate != null) {
                // For example, if current has Enabled = true and AllowUserConfiguration = false,
                // and the delta has Enabled = null and AllowUserConfiguration = true, the result
                // has Enabled = true and AllowUserConfiguration = true.
                merged.centrallyManagedFirmwareUpdate = MergeCentrallyManagedFirmwareUpdateConfig(merged.centrallyManagedFirmwareUpdate, delta.centrallyManagedFirmwareUpdate);
            }

            // At the top level, neither this instance nor delta has been changed.
            return merged;
        }

        /// <summary>
        /// Returns a new object with the same four property values, or null for null input. Because
        /// strings and nullable bools are immutable, the copy can be changed without affecting the
        /// input object.
        /// </summary>
        private static CentrallyManagedFirmwareUpdateConfig CloneCentrallyManagedFirmwareUpdateConfig(
            CentrallyManagedFirmwareUpdateConfig centrallyManagedFirmwareUpdateConfig
        )
        {
            // A missing firmware config stays missing, so copying an unset configuration does not
            // create an empty sub-object.
            if (centrallyManagedFirmwareUpdateConfig == null) {
                return null;
            }

            return new CentrallyManagedFirmwareUpdateConfig
            {
                Enabled = centrallyManagedFirmwareUpdateConfig.Enabled,
                RootUri = centrallyManagedFirmwareUpdateConfig.RootUri,
                CheckInterval = centrallyManagedFirmwareUpdateConfig.CheckInterval,
                AllowUserConfiguration = centrallyManagedFirmwareUpdateConfig.AllowUserConfiguration
            };
        }

        /// <summary>
        /// Builds a fresh object from a clone of current, with each delta property that is present
        /// laid on top. current may be null, but delta must not be, because its properties are read
        /// without a check. The result is never null and never the same object as either argument.
        /// </summary>
        private static CentrallyManagedFirmwareUpdateConfig MergeCentrallyManagedFirmwareUpdateConfig(
            CentrallyManagedFirmwareUpdateConfig current,
            CentrallyManagedFirmwareUpdateConfig delta
        )
        {
            // When current is null, merging starts from an all-null object. The result then holds
            // only the properties that the delta supplies.
            CentrallyManagedFirmwareUpdateConfig merged = CloneCentrallyManagedFirmwareUpdateConfig(current) ?? new CentrallyManagedFirmwareUpdateConfig();

            // As at the top level, a delta that holds false for Enabled or AllowUserConfiguration
            // still overrides.
            if (delta.Enabled.HasValue) {
                merged.Enabled = delta.Enabled;
            }
            if (delta.RootUri != null) {
                merged.RootUri = delta.RootUri;
            }
            // CheckInterval is a string, so it is checked for null rather than with HasValue. Its
            // contents are not parsed here.
            if (delta.CheckInterval != null) {
                merged.CheckInterval = delta.CheckInterval;
            }
            if (delta.AllowUserConfiguration.HasValue) {
                merged.AllowUserConfiguration = delta.AllowUserConfiguration;
            }

            return merged;
        }
    }

    /// <summary>
    /// Sub-settings for firmware updates. The JsonProperty attributes pin each property to a
    /// lowercase-first JSON key, so renaming a C# property does not change the serialized name.
    /// </summary>
    public class CentrallyManagedFirmwareUpdateConfig
    {
        /// <summary>
        /// Serialized as "enabled". When it is null in a delta, merge leaves the current value
        /// unchanged.
        /// </summary>
        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("rootUri")]
        public string RootUri { get; set; }

        /// <summary>
        /// The interval is kept as raw text. Any parsing into a time span is done by whatever code
        /// reads it.
        /// </summary>
        [JsonProperty("checkInterval")]
        public string CheckInterval { get; set; }

        [JsonProperty("allowUserConfiguration")]
        public bool? AllowUserConfiguration { get; set; }
    }
}
