namespace ScreenInStyle.Hotkey;

/// <summary>
/// 明るさの調整種別の列挙型
/// </summary>
public enum BrightnessControlType
{
    /// <summary>
    /// 増加
    /// </summary>
    Increase,
    /// <summary>
    /// 減少
    /// </summary>
    Decrease, 
    /// <summary>
    /// 微増
    /// </summary>
    IncreaseSmall, 
    /// <summary>
    /// 微減
    /// </summary>
    DecreaseSmall
}
