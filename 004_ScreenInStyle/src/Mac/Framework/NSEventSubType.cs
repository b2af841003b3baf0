namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// イベントのサブタイプ
/// </summary>
public enum NSEventSubType : short
{
    /// <summary>
    /// The underlying type is short to match the native field width.
    /// </summary>
    MediaKeys = 8
}
