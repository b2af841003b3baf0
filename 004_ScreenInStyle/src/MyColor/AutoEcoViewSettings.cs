using Newtonsoft.Json;
using ScreenInStyle.AppSettings.Converters;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.MyColor;

#region AEVの設定クラス

/// <summary>
/// AEV設定クラス
/// VewControllerで直接使う部分は最小限に留める
/// </summary>
/// <param name="AutoEcoViewEnabled">AEV有効/無効</param>
/// <param name="DetailSettings">AEV詳細設定</param>
public record AutoEcoViewSettings(ScreenInStyle.MonitorManagement.Condition AutoEcoViewEnabled, [property: JsonConverter(typeof(AutoEcoViewDetailSettingsConverter))] AutoEcoViewDetailSettings DetailSettings);

/// <summary>
/// Targetのデータのクラス
/// </summary>
/// <param name="Brightness">輝度のTarget</param>
/// <param name="AEVv2Bright">AEVv2のBrightモードのTarget</param>
/// <param name="AEVv2Dark">AEVv2のDarkモードのTarget</param>
public record TargetCandelas(double? Brightness, double? AEVv2Bright, double? AEVv2Dark)
{
    /// <summary>
    /// 輝度用TargetCandelaを生成する
    /// </summary>
    /// <param name="brightness">輝度</param>
    /// <returns>輝度用TargetCandela</returns>
    public static TargetCandelas FromBrightness(double? brightness) => new(brightness, null, null);

    /// <summary>
    /// AEVv2用TargetCandelaを生成する
    /// </summary>
    /// <param name="v2_bright">v2明るい部屋の値</param>
    /// <param name="v2_dark">v2暗い部屋の値</param>
    /// <returns>AEVv2用TargetCandela</returns>
    public static TargetCandelas FromAEVv2Settings(double? v2_bright, double? v2_dark) => new(null, v2_bright, v2_dark);
}
#endregion
