using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using ScreenInStyle.Win32;

namespace ScreenInStyle.Common
{
    /// <summary>
    /// Window and cursor queries used when placing foreign windows.
    /// </summary>
    public static class SystemUtils
    {
        /// <summary>
        /// Whether this process runs elevated.
        /// </summary>
        public static bool IsSisElevated()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Whether the process owning the window runs elevated. A process whose token cannot be
        /// read counts as elevated.
        /// </summary>
        public static bool IsWindowElevated(IntPtr hwnd)
        {
            NativeMethods.GetWindowThreadProcessId(hwnd, out uint processId);
            IntPtr process = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (process == IntPtr.Zero)
            {
                return true;
            }

            try
            {
                if (!NativeMethods.OpenProcessToken(process, NativeMethods.TOKEN_QUERY, out IntPtr token))
                {
                    return true;
                }

                try
                {
                    if (!NativeMethods.GetTokenInformation(token, NativeMethods.TokenElevation, out int elevated, sizeof(int), out _))
                    {
                        return true;
                    }
                    return elevated != 0;
                }
                finally
                {
                    NativeMethods.CloseHandle(token);
                }
            }
            finally
            {
                NativeMethods.CloseHandle(process);
            }
        }

        /// <summary>
        /// Whether the window scales itself per monitor (per-monitor or per-monitor v2 awareness).
        /// </summary>
        public static bool IsPerMonitorAwareWindowContext(IntPtr hwnd)
        {
            IntPtr context = NativeMethods.GetWindowDpiAwarenessContext(hwnd);
            return NativeMethods.GetAwarenessFromDpiAwarenessContext(context) == NativeMethods.DPI_AWARENESS_PER_MONITOR_AWARE;
        }

        /// <summary>
        /// Whether every monitor uses the same DPI.
        /// </summary>
        public static bool IsSingleDpiEnvironment()
        {
            return System.Windows.Forms.Screen.AllScreens
                .Select(screen =>
                {
                    var center = new POINT { X = screen.Bounds.X + screen.Bounds.Width / 2, Y = screen.Bounds.Y + screen.Bounds.Height / 2 };
                    NativeMethods.GetDpiForMonitor(NativeMethods.MonitorFromPoint(center, MonitorDefaultTo.Nearest), DpiType.Effective, out uint dpiX, out uint dpiY);
                    return (dpiX, dpiY);
                })
                .Distinct()
                .Count() <= 1;
        }

        /// <summary>
        /// Whether the cursor currently shows one of the sizing arrows, as while a window border is
        /// dragged.
        /// </summary>
        public static bool IsCursorTypeResizing()
        {
            var info = new NativeMethods.CURSORINFO { cbSize = Marshal.SizeOf<NativeMethods.CURSORINFO>() };
            if (!NativeMethods.GetCursorInfo(ref info))
            {
                return false;
            }

            return new[] { NativeMethods.IDC_SIZENWSE, NativeMethods.IDC_SIZENESW, NativeMethods.IDC_SIZEWE, NativeMethods.IDC_SIZENS }
                .Any(id => NativeMethods.LoadCursor(IntPtr.Zero, new IntPtr(id)) == info.hCursor);
        }
    }
}
