namespace ScreenInStyle.UI.Contents.HotkeyOsd;

/// <summary>
/// OSD に表示する値の種類
/// </summary>
public enum OsdType
{
    Brightness,
    Volume,
}
