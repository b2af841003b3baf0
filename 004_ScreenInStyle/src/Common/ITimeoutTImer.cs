namespace ScreenInStyle.Common;

/// <summary>
/// タイムアウトタイマー
/// </summary>
public interface ITimeoutTimer
{
    /// <summary>
    /// タイムアウトを設定する。
    /// </summary>
    /// <param name="timeout">タイムアウト時間</param>
    /// <param name="callback">タイムアウト時に実行する処理</param>
    /// <param name="cancellationToken">キャンセルトークン</param>
    Task SetTimeout(TimeSpan timeout, Func<Task> callback, CancellationToken cancellationToken = default);

    /// <summary>
    /// タイムアウトを設定する。
    /// </summary>
    /// <param name="timeout">タイムアウト時間</param>
    /// <param name="callback">タイムアウト時に実行する処理</param>
    /// <param name="cancellationToken">キャンセルトークン</param>
    Task SetTimeout(TimeSpan timeout, Action callback, CancellationToken cancellationToken = default);

    /// <summary>
    /// タイマーをキャンセルする。
    /// </summary>
    void Cancel();
}
