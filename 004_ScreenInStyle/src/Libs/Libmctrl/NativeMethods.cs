using System;
using System.Runtime.InteropServices;
using EmError = ScreenInStyle.Libs.Emerror.NativeMethods.EmError;

namespace ScreenInStyle.Libs.Libmctrl
{
    /// <summary>
    /// USB-HID report channel of a monitor (mctrl64). hMonitor is the handle from
    /// Libemc.NativeMethods.EmCtrlGetHIDHandle.
    /// </summary>
    public static class NativeMethods
    {
        private const string DllName = "mctrl64";

        /// <summary>
        /// Called for every input report of the monitor while reporting is on; data points to nCnt
        /// items of nBits bits each.
        /// </summary>
        public delegate void lpfnReportOn(uint h, ushort page, ushort usage, ushort nBits, ushort nCnt, IntPtr data, IntPtr user);

        /// <summary>
        /// Called once when reporting for the monitor ends.
        /// </summary>
        public delegate void lpfnReportOff(uint h, IntPtr user);

        /// <summary>
        /// The callbacks must stay alive until EmReportOFF.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmReportON(IntPtr hMonitor, lpfnReportOn reportOn, lpfnReportOff reportOff, IntPtr user);

        [DllImport(DllName)]
        public static extern EmError EmReportOFF(IntPtr hMonitor);

        /// <summary>
        /// Describes the feature report of usage page and id: interface, vendor and product id,
        /// byte order, and the items as bits per item and item count.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmGetFixedDataEx(IntPtr hMonitor, ushort page, ushort id, ref byte interfaceNo, ref long vid, ref long pid,
            ref bool bigEndian, ref ulong dataBits, ref ushort bits, ref ushort count, IntPtr report);

        [DllImport(DllName)]
        public static extern EmError EmGetFeatureArray(IntPtr hMonitor, ushort page, ushort id, [In, Out] byte[] buffer, ulong length);

        [DllImport(DllName)]
        public static extern EmError EmSetFeatureArray(IntPtr hMonitor, ushort page, ushort id, byte[] buffer, ulong length);
    }
}
