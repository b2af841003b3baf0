using System;
using ScreenInStyle.AppSettings.Converters;
using ScreenInStyle.Models;
using ScreenInStyle.MyColor.Settings;
using ScreenInStyle.Shim.Settings;
using ScreenInStyle.ViewModels.ColorModeFor23View;
using ScreenInStyle.ViewModels.Shim;
using ScreenInStyleCommon.ZenlaLio.EmcTypes;
using ScreenInStyleCommon.MonitorManagement;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ScreenInStyle.Shim.Settings
{
    /// <summary>
    /// AutoEcoViewDetailSettings wrapper
    /// v2024.05.29: 初版作成
    /// </summary>
    public record AutoEcoViewSettings(
        Condition AutoEcoViewEnabled,
        [property: JsonConverter(typeof(AutoEcoViewDetailSettingsConverter))]
        AutoEcoViewDetailSettings DetailSettings
    );

    /// <summary>
    /// 目標輝度。Brightness と AutoEcoViewv2考慮時の値。どちらも指定されるケースがあるらしい。
    /// v2024.05.29: 初版作成
    /// </summary>
    public record TargetCandelas(
        double? Brightness,

        double? AEVv2Bright,
        double? AEVv2Dark
    )
    {
        // NOTE: デフォルト値らしきものはいらない
        public static TargetCandelas FromBrightness(double? brightness)
            => new TargetCandelas(brightness, AEVv2Bright: null, AEVv2Dark: null);
        /// <summary>
        /// Brightness is always null here; use FromBrightness for the plain brightness case, since
        /// the two factories each fill only their own fields.
        /// </summary>
        public static TargetCandelas FromAEVv2Settings(double? v2_bright, double? v2_dark)
            => new TargetCandelas(Brightness: null, v2_bright, v2_dark);
    };

    /// <summary>
    /// <see cref="ApplicationConfigRoot.BlueLightCutSettingHistory"/> 作成により必要となった 設定モデルクラス
    /// v2024.05.29: 初版作成;
    /// v2024.05.30: Type の記述方法を修正;
    /// </summary>
    public record MyColorConfiguration(
          string Product
        , string Serial

        , FineContrast? ColorMode
        , uint? Brightness
        , uint? MaxBrightness
        , double? Contrast
        , uint? ColorTemperature
        , double? Gamma
        , AutoEcoViewSettings AutoEcoViewSetting
        , Gain Gain
        , uint? GainMax
        , TargetCandelas TargetCandela
        , FactoryPanelLuminance? PanelLuminance
        , MonitorCapability.USBPowerDeliveryType PowerDeliveryType
        )
    {
        /// <summary>
        /// 現在の <paramref name="monitor"/> の色設定を、
        /// 色設定文字列表現に変換した結果をデフォルトとして返します
        /// !!! 
        /// NOTE: いちおう <paramref name="monitor"/> の interface 型のままにしておくけど、
        /// NOTE: ここだけは固定で Shim あるいは Model に依存して
        /// NOTE: この型パラメータを渡す運用でいいと思っている。
        /// !!! 
        /// </summary>
        /// <param name="monitor"></param>
        /// <returns></returns>
        public static MyColorConfiguration CreateFrom(IEvsatorMonitor monitor)
        {
            // Only the shim implementation is accepted because GetMonitor() is needed to reach the
            // underlying monitor; any other IEvsatorMonitor fails here with ArgumentException
            // rather than later with a null or cast error.
            if (monitor is not EvsatorMonitorShim shimmedMonitor)
                throw new ArgumentException("Invalid monitor type", nameof(monitor));

            // The snapshot is always taken with AEVv2 treated as running and MyColor23 treated as
            // not running, whatever the monitor's actual state, so a saved configuration reflects
            // those assumptions.
            var latestSetting = App.appController.myColorSettingController.createSetting(isRunningAEVv2: true, isRunningMyColor23: false, shimmedMonitor.GetMonitor());

            // Conversion goes through the settings converter so the saved record uses the same
            // string representation as the rest of the colour settings.
            var result = MyColorSettingsConverter.MyColorConfigurationConverter(latestSetting);

            return result;
        }
    }
}
