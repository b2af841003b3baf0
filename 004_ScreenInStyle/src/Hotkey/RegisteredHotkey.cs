/*
 * Pairs a hotkey combination with the OS data from its registration; its text is the hotkey
 * followed by that data in parentheses.
 */
namespace ScreenInStyle.Hotkey;

/// <summary>システムに登録されたホットキーを表します。</summary>
/// <param name="Hotkey">登録されたホットキーの組み合わせ。</param>
/// <param name="NativeData">OSでのホットキーに関連するデータ。</param>
public record RegisteredHotkey(Hotkey Hotkey, INativeHotkeyData NativeData)
{
    /// <summary>RegisteredHotkeyを表す文字列を返します。</summary>
    /// <returns>RegisteredHotkeyを表す文字列。</returns>
    public override string ToString()
    {
        return $"Hotkey: {Hotkey} ({NativeData})";
    }
}
