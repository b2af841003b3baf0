/*
 * Declares one boolean emc64 native call that takes a display descriptor by reference.
 */
using System.Runtime.InteropServices;

namespace ZenlaLio
{
    partial class Emc
    {
        [DllImport("emc64")]
        static extern bool EMC_IsActive(ref EmcDisplayInfo cinfo);
    }
}
