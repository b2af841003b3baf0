using Newtonsoft.Json;

namespace ScreenInStyleCommon.MonitorManagement;

/// <summary>
/// Cross-process settings that each <see cref="AutoEcoView"/> instance has.
/// </summary>
public interface AutoEcoViewDetailSettings
{
    /// <summary>
    /// Type of this <see cref="AutoEcoViewDetailSettings"/>.
    /// </summary>
    [JsonIgnore]
    AutoEcoViewType Type { get; }
}
