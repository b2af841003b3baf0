using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.AppSettings.Capability;

/// <summary>
/// モニタ機能を取得するサービス
/// </summary>
public interface IMonitorCapabilityService
{
    /// <summary>
    /// すべてのモニタ機能を取得する
    /// </summary>
    IEnumerable<MonitorCapability> MonitorCapabilities
    {
        // This is the full set of known capabilities. The per-product lookups below select from
        // this data.
        get;
    }

    /// <summary>
    /// 指定した機種のモニタ機能を取得する
    /// </summary>
    /// <param name="product">機種名、もしくは製品コード</param>
    /// <returns>モニタ機能の情報</returns>
    MonitorCapability GetMonitorCapability(string product);

    /// <summary>
    /// 指定した機種、シリアルナンバーのモニタ機能を取得する
    /// </summary>
    /// <param name="product">機種名</param>
    /// <param name="serial">シリアルナンバー</param>
    /// <returns>モニタ機能の情報</returns>
    MonitorCapability GetMonitorCapability(string product, string serial);
}
