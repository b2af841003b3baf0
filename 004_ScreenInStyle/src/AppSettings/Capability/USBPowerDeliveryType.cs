namespace ScreenInStyle.AppSettings.Capability;

/// <summary>
/// USB PDタイプ
/// </summary>
public enum USBPowerDeliveryType
{
    /// <summary>
    /// 不明
    /// </summary>
    Unknown,
    /// <summary>
    /// Normal
    /// </summary>
    Normal,
    /// <summary>
    /// High
    /// </summary>
    High
}
