using Newtonsoft.Json;

namespace ScreenInStyleCommon.MonitorManagement;

/// <summary>
/// Display-only names are excluded from JSON; identity is persisted through Serial and Product.
/// </summary>
public partial interface IMonitor
{
    [JsonIgnore]
    string DisplayProduct { get; }

    [JsonIgnore]
    string IdentifiableName { get; }

    bool IsSameMonitor(IMonitor monitor);

    /// <summary>
    /// Same product with this <see cref="IMonitor"/>？
    /// </summary>
    bool IsSameProduct(IMonitor monitor);
}
