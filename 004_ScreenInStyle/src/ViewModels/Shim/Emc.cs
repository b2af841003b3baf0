/*
 * Holds Gain, an immutable record of red, green and blue channel gains used by the monitor shim.
 */
using ScreenInStyle.Libs.Emerror;
using ScreenInStyle.Libs.Libemc;
using ScreenInStyleCommon.MonitorManagement;
using System.Runtime.CompilerServices;

namespace ScreenInStyle.ViewModels.Shim;

public class Emc
{
    /// <summary>
    /// RGB赤・緑・青チャンネルゲイン
    /// </summary>
    public record Gain(uint Red, uint Green, uint Blue);
}
