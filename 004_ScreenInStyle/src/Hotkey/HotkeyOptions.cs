using ScreenInStyle.Hotkey.Setting;

namespace ScreenInStyle.Hotkey;

/// <summary>ホットキーのオプションを表します。</summary>
/// <param name="HotkeyDelay">抑止時間を問い合わせるインスタンス。</param>
public record HotkeyOptions(HotkeyDelay HotkeyDelay)
{
    /// <summary>デフォルト値。</summary>
    public static HotkeyOptions Default => new(new HotkeyDelay());
}
