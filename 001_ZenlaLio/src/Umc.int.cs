/*
 * Declares int-returning umc64 calls that pass a monitor descriptor by reference; ML_GetMonitor
 * also takes an integer index.
 */
using System.Runtime.InteropServices;

namespace ZenlaLio
{
    partial class Umc
    {
        [DllImport("umc64")]
        static extern int ML_ResetToFactoryDefault(ref UmcMonitorInfo cinfo);
        [DllImport("umc64")]
        static extern int ML_GetMonitor(int index, ref UmcMonitorInfo monitor_info);
    }
}
