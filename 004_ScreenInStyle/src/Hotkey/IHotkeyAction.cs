using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.Hotkey;

/// <summary>
/// ホットキーで実行されるコマンドを実装するためのインターフェイスです。
/// </summary>
public interface IHotkeyAction
{
    /// <summary>
    /// ホットキーで実行するコマンドのメソッドです。
    /// </summary>
    /// <param name="monitor">コマンドを実行する対象のモニターオブジェクト</param>
    void RunAction(IEvsatorMonitor monitor);

    /// <summary>
    /// ホットキーで実行するコマンドのメソッドです。
    /// </summary>
    /// <param name="monitor">コマンドを実行する対象のモニターオブジェクト</param>
    /// <param name="options">ホットキーオプション</param>
    /// <remarks>
    /// オプションはJSONファイルでユーザが指定することであらかじめ記述された値が渡される。
    /// </remarks>
    void RunAction(IEvsatorMonitor monitor, HotkeyOptions options);
}
