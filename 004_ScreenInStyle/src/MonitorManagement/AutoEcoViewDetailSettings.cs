using System.Text.Json.Serialization;
using ZenlaLio.Emc;

namespace ScreenInStyle.MonitorManagement;

public abstract record AutoEcoViewDetailSettings;

/// <summary>
/// Type is computed with no backing field, so it is not part of the constructor or of record
/// equality.
/// </summary>
public record AutoEcoViewDetail3Point(
  uint MaxPointBrightness,
  AutoEcoViewAmbientLightLevel MaxPointAmbientLightLevel,
  uint MinPointBrightness,
  AutoEcoViewAmbientLightLevel MinPointAmbientLightLevel,
  uint InflectionPointBrightness,
  uint InflectionPointAmbientLight) : AutoEcoViewDetailSettings {
  public AutoEcoViewType Type => AutoEcoViewType.T_3Points;
}
