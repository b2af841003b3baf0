namespace ScreenInStyle.Hotkey;

/// <summary>
/// ホットキーの登録をサポートするインターフェイスです。
/// </summary>
public interface IHotkeyRegistry
{
    /// <summary>
    /// ホットキーが押された時に通知されるイベントです。
    /// </summary>
    event EventHandler<HotkeyEventData> HotkeyPressed;

    /// <summary>
    /// 登録したホットキーの情報を取得します。
    /// </summary>
    IReadOnlyCollection<RegisteredHotkey> RegisteredHotkeys
    {
        // This is read-only, so it changes only through RegisterHotkey, UnregisterHotkey and
        // UnregisterAll. Callers should not expect to modify the collection directly.
        get;
    }

    /// <summary>
    /// ホットキー処理を初期化します。
    /// </summary>
    void Initialize();

    /// <summary>
    /// ホットキー処理を終了化します。
    /// </summary>
    void Terminate();

    /// <summary>
    /// ホットキーを登録します。
    /// </summary>
    /// <param name="hotkey">ホットキーの情報</param>
    /// <returns>登録されたホットキーの情報</returns>
    RegisteredHotkey RegisterHotkey(Hotkey hotkey);

    /// <summary>
    /// ホットキーをすべて解除します。
    /// </summary>
    void UnregisterAll();

    /// <summary>
    /// 登録されたホットキーを解除します。
    /// </summary>
    /// <param name="registered_hotkey">解除対象の登録済みホットキー情報</param>
    void UnregisterHotkey(RegisteredHotkey registered_hotkey);
}
