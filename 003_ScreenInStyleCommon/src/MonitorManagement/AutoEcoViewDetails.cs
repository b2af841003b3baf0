using System;
using static ScreenInStyleCommon.ZenlaLio.EmcTypes;

namespace ScreenInStyleCommon.MonitorManagement;
public record AutoEcoViewDetail3Point(uint MaxPointBrightness, AutoEcoViewAmbientLightLevel MaxPointAmbientLightLevel, uint MinPointBrightness, AutoEcoViewAmbientLightLevel MinPointAmbientLightLevel, uint InflectionPointBrightness, uint InflectionPointAmbientLight) : AutoEcoViewDetailSettings
{
    /// <summary>
    /// Type is fixed per record, so consumers can switch on it without type checks.
    /// </summary>
    public AutoEcoViewType Type => AutoEcoViewType.T_3Points;
}
/// <summary>
/// Two-point curve: a bright anchor and a dark anchor, each brightness with its ambient light.
/// </summary>
public record AutoEcoViewDetailVer2(uint BrightPointBrightness, uint BrightPointAmbientLight, uint DarkPointBrightness, uint DarkPointAmbientLight) : AutoEcoViewDetailSettings
{
    public AutoEcoViewType Type => AutoEcoViewType.Version2;
}
