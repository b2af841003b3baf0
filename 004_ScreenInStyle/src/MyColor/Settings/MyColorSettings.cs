/*
 * Exposes the My Color state as an observable setting over the shared myColorSettingConfig,
 * turning that flat stored record into a MyColorConfiguration and back through
 * MyColorSettingsConverter. Enabled and AutoApply pass straight through. Configuration converts on
 * every read and replaces the whole stored record on every write. The class subscribes to its own
 * SettingChanged, so NotifyChange reapplies the settings when both flags are on and updates the
 * tray menu item. The two converters are meant to mirror each other, so a stored record survives a
 * read followed by a write.
 */
using Newtonsoft.Json;
using ScreenInStyle.Models.Settings;
using ScreenInStyle.MyColor.Settings;
using ScreenInStyle.Shim.Settings;
using ScreenInStyleCommon.AppSettings;
using ScreenInStyleCommon.ZenlaLio.EmcTypes;
using ScreenInStyleCommon.MonitorManagement;
using System;

namespace ScreenInStyle.MyColor.Settings
{
    public class MyColorSettings : IObservableSetting
    {
        public event EventHandler? SettingChanged;

        public bool Enabled
        {
            get { return App.appController.settingController.myColorSettingConfig.isEnabled; }
            set { App.appController.settingController.myColorSettingConfig.isEnabled = value; }
        }

        public bool AutoApply
        {
            get { return App.appController.settingController.myColorSettingConfig.isAutoApply; }
            set { App.appController.settingController.myColorSettingConfig.isAutoApply = value; }
        }       

        /// <summary>
        /// The getter returns null when there is no stored record or it lacks a product or serial,
        /// so a record without a monitor identity counts as no configuration at all.
        /// </summary>
        public MyColorConfiguration? Configuration
        {
            get
            {
                var config = App.appController.settingController.myColorSettingConfig;

                if(config is null || config.product == null || config.serial == null)
                {
                    return null;
                }

                return MyColorSettingsConverter.MyColorConfigurationConverter(config);
            }
            // Enabled and AutoApply are read from the current record before it is replaced, which
            // carries both flags into the new one. Assigning null keeps the flags but clears every
            // monitor value. Each write swaps in a new object rather than changing the existing
            // one.
            set
            {
                var config = MyColorSettingsConverter.MyColorSettingConfigConverter(Enabled, AutoApply, value);
                App.appController.settingController.myColorSettingConfig = config;
            }
        }

        public void NotifyChange()
        {
            this.SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribing in the constructor means OnSettingChanged runs on every NotifyChange, ahead
        /// of any handler added later.
        /// </summary>
        public MyColorSettings() {
            SettingChanged += OnSettingChanged;
        }

        /// <summary>
        /// Both flags must be on before the settings are applied again, while the tray item is
        /// updated on every notification. notifyIcon may be null, in which case that step is
        /// skipped.
        /// </summary>
        private void OnSettingChanged(object? sender, EventArgs e)
        {
            if (Enabled && AutoApply)
            {
                App.appController.myColorSettingController.applyMyColorSettings(false);
            }

            App.notifyIcon?.toogleMyColorSettingMenuItem(Enabled);
        }

        public override string? ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    
    /// <summary>
    /// Maps between the flat, nullable stored record and MyColorConfiguration; the two methods are
    /// inverses for the fields they both handle.
    /// </summary>
    class MyColorSettingsConverter
    {
        public static MyColorConfiguration MyColorConfigurationConverter(ScreenInStyle.Models.Settings.MyColorSettingConfig config)
        {
            var product = config.product;
            var serial = config.serial;
            // The stored uint is cast to FineContrast; the reverse converter casts it back to
            // uint.
            var colorMode = config.colorMode is null ? (FineContrast?)null : (FineContrast)config.colorMode.Value; 
            var brightness = config.brightness;
            var maxBrightness = config.maxBrightness;
            var contrast = config.contrast;
            var colorTemperature = config.colorTemperature;
            var gamma = config.gamma;

            // AutoEcoView settings are rebuilt only when the stored block and its enabled flag
            // both exist; otherwise the result is null. The flag becomes TYPE_ON or TYPE_OFF. The
            // stored type selects the detail class, and any other type, including TYPE_UNKNOWN,
            // gives null details. Every point field for the selected type must be set, because
            // .Value on a null nullable throws InvalidOperationException.
            var autoEcoViewSetting = config.autoEcoViewSettings is not null
                                    && config.autoEcoViewSettings.isAutoEcoViewEnabled is not null
                ? new AutoEcoViewSettings(config.autoEcoViewSettings.isAutoEcoViewEnabled.Value ? Condition.TYPE_ON : Condition.TYPE_OFF,
                    config.autoEcoViewSettings.autoEcoViewType switch
                    {
                        ScreenInStyle.Models.AutoEcoViewSettings.AutoEcoViewType.TYPE_3POINTS =>
                            new AutoEcoViewDetail3Point(
                                config.autoEcoViewSettings.maxPointBrightness!.Value,
                                config.autoEcoViewSettings.maxPointAmbientLightLevel!.Value,
                                config.autoEcoViewSettings.minPointBrightness!.Value,
                                config.autoEcoViewSettings.minPointAmbientLightLevel!.Value,
                                config.autoEcoViewSettings.inflectionPointBrightness!.Value,
                                config.autoEcoViewSettings.inflectionPointAmbientLight!.Value),
                        ScreenInStyle.Models.AutoEcoViewSettings.AutoEcoViewType.TYPE_VER2 =>
                            new AutoEcoViewDetailVer2(
                                config.autoEcoViewSettings.brightPointBrightness!.Value,
                                config.autoEcoViewSettings.brightPointAmbientLight!.Value,
                                config.autoEcoViewSettings.darkPointBrightness!.Value,
                                config.autoEcoViewSettings.darkPointAmbientLight!.Value),
                        _ => null
                    })
                : null;

            // A gain is built only when all three channels are stored. For example, r=200, g=180,
            // b=null gives a null gain.
            var TargetGain = config.rGain is null || config.gGain is null || config.bGain is null
                ? null
                : new Gain((uint)config.rGain, (uint)config.gGain, (uint)config.bGain);
            var maxGain = config.maxGain;

            // No stored field feeds this, so the configuration is built with a null target
            // luminance.
            TargetCandelas? targetLuminance = null;
            // As with gain, all three measured candela values are needed; if any is missing the
            // panel luminance is null. The fourth argument is passed as null.
            var PanelLuminance = config.rMeasuredCandela is null || config.gMeasuredCandela is null || config.bMeasuredCandela is null
                ? (FactoryPanelLuminance?)null
                : new FactoryPanelLuminance((double)config.rMeasuredCandela!, (double)config.gMeasuredCandela!, (double)config.bMeasuredCandela!, null);

            // A missing value becomes 0 before the cast to USBPowerDeliveryType. Because the
            // reverse converter always writes this field, a round trip stores 0 explicitly.
            var powerDeliveryType = config.usbPowerDelivery is null ? 0 : config.usbPowerDelivery.Value;

            return new MyColorConfiguration(
                product, serial, colorMode,
                brightness, maxBrightness, contrast,
                colorTemperature, gamma, autoEcoViewSetting,
                TargetGain, maxGain, targetLuminance,
                PanelLuminance, (ScreenInStyle.Models.MonitorCapability.USBPowerDeliveryType) powerDeliveryType
            );
        }

        /// <summary>
        /// Always returns a new record holding the two flags, so nothing from the previous stored
        /// record survives beyond what value supplies.
        /// </summary>
        public static ScreenInStyle.Models.Settings.MyColorSettingConfig MyColorSettingConfigConverter(bool Enabled, bool AutoApply, MyColorConfiguration? value)
        {
            var config = new ScreenInStyle.Models.Settings.MyColorSettingConfig
            {
                isEnabled = Enabled,
                isAutoApply = AutoApply,
            };

            // A null configuration clears every monitor field and the AutoEcoView block, which the
            // Configuration getter then reads back as null.
            if(value is null)
            {
                config.product = null;
                config.serial = null;
                config.colorMode = null;
                config.brightness = null;
                config.maxBrightness = null;
                config.contrast = null;
                config.colorTemperature = null;
                config.gamma = null;
                config.rGain = null;
                config.gGain = null;
                config.bGain = null;
                config.maxGain = null;
                config.rMeasuredCandela = null;
                config.gMeasuredCandela = null;
                config.bMeasuredCandela = null;
                config.usbPowerDelivery = null;
                config.autoEcoViewSettings = null;
                return config;
            }

            config.product = value.Product;
            config.serial = value.Serial;
            // This is the inverse of the FineContrast cast in MyColorConfigurationConverter.
            config.colorMode = value.ColorMode is null ?
                    (uint?)null : (uint)value.ColorMode.Value;
            config.brightness = value.Brightness;
            config.maxBrightness = value.MaxBrightness;
            config.contrast = value.Contrast;
            config.colorTemperature = value.ColorTemperature;
            config.gamma = value.Gamma;

            // A null Gain leaves all three channels null, which the reverse converter reads back
            // as no gain.
            config.rGain = value.Gain?.Red;
            config.gGain = value.Gain?.Green;
            config.bGain = value.Gain?.Blue;
            config.maxGain = value.GainMax;

            if (value.PanelLuminance is not null)
            {
                config.rMeasuredCandela = value.PanelLuminance.Value.Red;
                config.gMeasuredCandela = value.PanelLuminance.Value.Green;
                config.bMeasuredCandela = value.PanelLuminance.Value.Blue;
            }
            else
            {
                config.rMeasuredCandela = null;
                config.gMeasuredCandela = null;
                config.bMeasuredCandela = null;
            }

            // Written even when the other fields are empty.
            config.usbPowerDelivery = (uint)value.PowerDeliveryType;

            if (value.AutoEcoViewSetting is not null)
            {
                // The record is new, so this block is always null here and is created at this
                // point.
                if(config.autoEcoViewSettings is null)
                {
                    config.autoEcoViewSettings = new ScreenInStyle.Models.AutoEcoViewSettings();
                }

                config.autoEcoViewSettings.isAutoEcoViewEnabled = value.AutoEcoViewSetting.AutoEcoViewEnabled == Condition.TYPE_ON;
                // Only the fields for the matching detail type are filled; the other type's point
                // fields keep their defaults.
                if (value.AutoEcoViewSetting.DetailSettings is AutoEcoViewDetail3Point _3Points)
                {
                    config.autoEcoViewSettings.autoEcoViewType = ScreenInStyle.Models.AutoEcoViewSettings.AutoEcoViewType.TYPE_3POINTS;
                    config.autoEcoViewSettings.maxPointBrightness = _3Points.MaxPointBrightness;
                    config.autoEcoViewSettings.maxPointAmbientLightLevel = _3Points.MaxPointAmbientLightLevel;
                    config.autoEcoViewSettings.minPointBrightness = _3Points.MinPointBrightness;
                    config.autoEcoViewSettings.minPointAmbientLightLevel = _3Points.MinPointAmbientLightLevel;
                    config.autoEcoViewSettings.inflectionPointBrightness = _3Points.InflectionPointBrightness;
                    config.autoEcoViewSettings.inflectionPointAmbientLight = _3Points.InflectionPointAmbientLight;
                }
                else if(value.AutoEcoViewSetting.DetailSettings is AutoEcoViewDetailVer2 ver2)
                {
                    config.autoEcoViewSettings.autoEcoViewType = ScreenInStyle.Models.AutoEcoViewSettings.AutoEcoViewType.TYPE_VER2;
                    config.autoEcoViewSettings.brightPointBrightness = ver2.BrightPointBrightness;
                    config.autoEcoViewSettings.brightPointAmbientLight = ver2.BrightPointAmbientLight;
                    config.autoEcoViewSettings.darkPointBrightness = ver2.DarkPointBrightness;
                    config.autoEcoViewSettings.darkPointAmbientLight = ver2.DarkPointAmbientLight;
                }
                else
                {
                    // Details of an unrecognised class are dropped: TYPE_UNKNOWN reads back as
                    // null details while the enabled flag is kept.
                    config.autoEcoViewSettings.autoEcoViewType = ScreenInStyle.Models.AutoEcoViewSettings.AutoEcoViewType.TYPE_UNKNOWN;
                }
            }
            else
            {
                // autoEcoViewSettings is still null on the new config at this point, so it is
                // created here before its fields are cleared.
                if(config.autoEcoViewSettings is null)
                {
                    config.autoEcoViewSettings = new ScreenInStyle.Models.AutoEcoViewSettings();
                }
                // A null enabled flag makes MyColorConfigurationConverter return null AutoEcoView
                // settings, so a missing setting survives a round trip.
                config.autoEcoViewSettings.isAutoEcoViewEnabled = null;
                config.autoEcoViewSettings.autoEcoViewType = ScreenInStyle.Models.AutoEcoViewSettings.AutoEcoViewType.TYPE_UNKNOWN;
            }

            return config;
        }
    }
}
