/*
 * Pairs a key with its modifier keys as a value record and formats them for display, modifiers
 * first, joined by a plus sign.
 */
namespace ScreenInStyle.Hotkey;

/// <summary>ホットキーの組み合わせを表します。</summary>
/// <param name="Key">ホットキーのキー。</param>
/// <param name="Modifiers">ホットキーの修飾キー。</param>
public record Hotkey(Keys Key, Modifiers Modifiers)
{
    /// <summary>ホットキーを表す文字列を返します。</summary>
    /// <returns>ホットキーを表す文字列。</returns>
    public override string ToString()
    {
        return $"{Modifiers.ToDisplayString()} + {Key.ToDisplayString()}";
    }
}
