namespace ScreenInStyle.AutoColorMode;

/// <summary>
/// 実行アプリケーションの監視を行います。
/// </summary>
public interface IAppMonitor
{
    /// <summary>
    /// 現在実行しているアプリケーションを取得します。
    /// </summary>
    IEnumerable<RunningApp> GetRunningApps();

    /// <summary>
    /// アクティブなアプリケーションが変わったときに発生するイベントです。
    /// </summary>
    event EventHandler<RunningApp> ActiveAppChanged;
}
