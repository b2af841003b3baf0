namespace ScreenInStyle.Common;

/// <summary>
/// タイマー機能のインターフェイスです。
/// </summary>
/// <remarks>
/// このインターフェイスを実装するには<see cref="ITimer.Elapsed"/>イベントと<seealso cref="ITimer.Start"/>、<see cref="ITimer.Stop"/>メソッドを実装します。
/// </remarks>
public interface ITimer
{
    /// <summary>
    /// タイマーの間隔が経過すると発生するイベント。
    /// </summary>
    event EventHandler Elapsed;

    /// <summary>
    /// タイマを開始するメソッド。
    /// </summary>
    void Start();
    /// <summary>
    /// タイマー処理を停止するメソッド
    /// </summary>
    /// <remarks>
    /// このメソッドを呼び出すと、<see cref="ITimer.Elapsed"/> イベントの発生を停止します。
    /// </remarks>
    void Stop();
}
