namespace ScreenInStyleCommon.MonitorManagement;

/// <summary>
/// モニターを表すインターフェースです
/// </summary>
public partial interface IMonitor
{
    /// <summary>
    /// モニターの製品名を取得します
    /// </summary>
    public string Product { get; }

    /// <summary>
    /// モニターのシリアルを取得します
    /// </summary>
    public string Serial { get; }
}
