namespace ScreenInStyle.Hotkey;

/// <summary>
/// ホットキーの修飾キー指定に使用する値。
/// </summary>
[Flags]
public enum Modifiers : ushort
{
    /// <summary>
    /// 修飾キーなし
    /// </summary>
    None = 0,
    /// <summary>
    /// Ctrlキー
    /// </summary>
    Ctrl = 1,
    /// <summary>
    /// Altキー
    /// </summary>
    Alt = 2,
    /// <summary>
    /// Optionキー
    /// </summary>
    Option = Alt,
    /// <summary>
    /// Shiftキー
    /// </summary>
    Shift = 4,
    /// <summary>
    /// Windowsキー
    /// </summary>
    Win = 8,
    /// <summary>
    /// Commandキー
    /// </summary>
    Cmd = Win
}
