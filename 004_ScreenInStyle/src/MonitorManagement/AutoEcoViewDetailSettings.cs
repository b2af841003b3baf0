/*
 * Positional records that carry the detail settings for the two AutoEcoView curve types. Each
 * implements AutoEcoViewDetailSettings and reports its own Type: three points (maximum, minimum,
 * inflection) or a bright and dark point pair.
 */
using System.Text.Json.Serialization;
using static ZenlaLio.Emc;

namespace ScreenInStyle.MonitorManagement;

public record AutoEcoViewDetail3Point(
  uint MaxPointBrightness,
  AutoEcoViewAmbientLightLevel MaxPointAmbientLightLevel,
  uint MinPointBrightness,
  AutoEcoViewAmbientLightLevel MinPointAmbientLightLevel,
  uint InflectionPointBrightness,
  uint InflectionPointAmbientLight) : AutoEcoViewDetailSettings {
  public AutoEcoViewType Type => AutoEcoViewType.T_3Points;
}

public record AutoEcoViewDetailVer2(
  uint BrightPointBrightness,
  uint BrightPointAmbientLight,
  uint DarkPointBrightness,
  uint DarkPointAmbientLight) : AutoEcoViewDetailSettings {
  public AutoEcoViewType Type => AutoEcoViewType.Version2;
}
