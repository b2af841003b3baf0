/*
 * Declares one boolean umc64 native call that takes a monitor descriptor by reference.
 */
using System.Runtime.InteropServices;

namespace ZenlaLio
{
    partial class Umc
    {
        [DllImport("umc64")]
        static extern bool ML_MonitorExist(ref UmcMonitorInfo cinfo);
    }
}
