namespace ScreenInStyle.AppSettings.Capability;

/// <summary>
/// 測定タイプ
/// </summary>
public enum MeasureType
{
    /// <summary>
    /// 不明
    /// </summary>
    Unknown,
    /// <summary>
    /// 等倍輝度
    /// </summary>
    Linear,
    /// <summary>
    /// カーブ輝度
    /// </summary>
    GammaCurve
}
