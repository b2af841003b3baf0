using System.Runtime.InteropServices;

namespace ZenlaLio
{
    /// <summary>
    /// Argument of the EMC_* display imports. No caller reads a field, so the layout stays empty.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct EmcDisplayInfo
    {
    }

    /// <summary>
    /// Argument of the EMC_*V2 display imports. No caller reads a field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct EmcDisplayInfoV2
    {
    }

    /// <summary>
    /// Argument of the ML_* imports of umc64. No caller reads a field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct UmcMonitorInfo
    {
    }
}
