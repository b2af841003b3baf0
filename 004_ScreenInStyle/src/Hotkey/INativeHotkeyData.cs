namespace ScreenInStyle.Hotkey;

/// <summary>
/// OSでのホットキー登録に関連するデータを表します。
/// </summary>
public interface INativeHotkeyData
{
}
