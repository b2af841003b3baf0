namespace ScreenInStyle.Hotkey;

/// <summary>
/// 音量調整のタイプ列挙型
/// </summary>
public enum VolumeControlType
{
    /// <summary>
    /// 増加
    /// </summary>
    Up,
    /// <summary>
    /// 減少
    /// </summary>
    Down,
    /// <summary>
    /// ミュート
    /// </summary>
    Mute
}
