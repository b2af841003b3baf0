/*
 * Reads the effective DPI of a given monitor handle, or of the monitor a window sits on, through
 * Win32. It returns the result as a value type that compares by both axes. The window overload
 * finds the nearest monitor and delegates to the handle overload.
 */
using ScreenInStyle.Win32;
using System.Windows;

namespace ScreenInStyle.Views.Common
{
    public class DpiSupportHelper
    {
        public static Dpi GetMonitorDpi(Window window)
        {
            var hWnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            // Nearest maps a window that lies off every screen to the closest monitor, so the
            // handle passed on is never null.
            var hMonitor = NativeMethods.MonitorFromWindow(hWnd, MonitorDefaultTo.Nearest);

            return GetMonitorDpi(hMonitor);
        }

        public static Dpi GetMonitorDpi(nint monitor)
        {
            NativeMethods.GetDpiForMonitor(monitor, DpiType.Effective, out var dpiX, out var dpiY);
            return new Dpi { DpiX = dpiX, DpiY = dpiY };
        }
    }

    public struct Dpi
    {
        public static class Constants
        {
            /// <summary>
            /// 96 is the Windows baseline DPI for 100% scaling.
            /// </summary>
            public static readonly uint SystemDefault = 96;
        }

        public uint DpiX { get; set; }
        public uint DpiY { get; set; }

        public static Dpi Default => new Dpi { DpiX = Constants.SystemDefault, DpiY = Constants.SystemDefault };

        public override bool Equals(object? obj)
        {
            if (obj is Dpi other)
            {
                return DpiX == other.DpiX && DpiY == other.DpiY;
            }

            return false;
        }

        /// <summary>
        /// Mixes both axes so that values Equals treats as equal hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = -1185865213;
                hash = hash * -1521134295 + DpiX.GetHashCode();
                hash = hash * -1521134295 + DpiY.GetHashCode();
                return hash;
            }
        }

        public static bool operator ==(Dpi left, Dpi right) => left.Equals(right);
        public static bool operator !=(Dpi left, Dpi right) => !(left == right);
    }
}
