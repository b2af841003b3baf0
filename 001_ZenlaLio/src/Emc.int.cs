/*
 * Declares emc64 native calls that return int results; the display calls pass their descriptor
 * struct by reference.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace ZenlaLio
{
    partial class Emc
    {
        /// <summary>
        /// The managed name differs from the native export, so EntryPoint routes calls to
        /// EMC_Initialize_C.
        /// </summary>
        [DllImport("emc64", EntryPoint = "EMC_Initialize_C")]
        public static extern int EMC_Initialize();

        [DllImport("emc64")]
        static extern int EMC_GetDisplay(ref EmcDisplayInfo cinfo);

        [DllImport("emc64")]
        static extern int EMC_GetDisplayCount();

        [DllImport("emc64")]
        static extern int EMC_GetDisplayV2(ref EmcDisplayInfoV2 cinfo);

        [DllImport("emc64")]
        static extern int EMC_GetDisplayNameV2(ref EmcDisplayInfoV2 cinfo, StringBuilder sb);
    }
}
