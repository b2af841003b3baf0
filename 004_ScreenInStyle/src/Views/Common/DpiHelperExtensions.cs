/*
 * Moves, reads and centers a WPF window in screen pixels through Win32 calls on its native handle.
 * When the window has no handle yet, the two setters and PlaceCenter subscribe to
 * SourceInitialized and rerun with the same arguments once the native window exists. PlaceCenter
 * reads the window's pixel rectangle, computes a centered point on its monitor and passes it to
 * the no-resize setter.
 */
using ScreenInStyle.Win32;
using System;
using System.Windows;

namespace ScreenInStyle.Views.Common
{
    public static class DpiHelperExtensions
    {
        /// <summary>
        /// rect sets both position and size in pixels, and the flags leave activation and Z order
        /// unchanged.
        /// </summary>
        public static void SetWindowLocationInPhysicalCoordinate(this Window window, System.Drawing.Rectangle rect)
        {
            var hWnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            if (hWnd == IntPtr.Zero)
            {
                // 잠시후 윈도우가 만들어지면 그 때 작동
                window.SourceInitialized += (o, e) => { window.SetWindowLocationInPhysicalCoordinate(rect); };
                return;
            }

            // 버그인지 다른 창으로 이동된 상태에서 Resize했는지, 일부 창은 SetWindowPosition을 하면 화면 구석에 옮긴 창 크기로 리사이즈해버리는 경우가 있다...
            NativeMethods.SetWindowPos(hWnd, IntPtr.Zero, rect.X, rect.Y, rect.Width, rect.Height, SetWindowPosFlags.DoNotActivate | SetWindowPosFlags.IgnoreZOrder);

            // 버그인지 윈도우 크기가 다른 경우가 있다, 이 경우 Mouse를 reposition시키다보면 윈도우가 커진다...
            NativeMethods.SetWindowPos(hWnd, IntPtr.Zero, rect.X, rect.Y, rect.Width, rect.Height, SetWindowPosFlags.DoNotActivate | SetWindowPosFlags.IgnoreZOrder);
        }

        public static void SetWindowLocationInPhysicalCoordinateNoResize(this Window window, System.Drawing.Point pt)
        {
            var hWnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            if (hWnd == IntPtr.Zero)
            {
                // 잠시후 윈도우가 만들어지면 그 때 작동
                window.SourceInitialized += (o, e) => { window.SetWindowLocationInPhysicalCoordinateNoResize(pt); };
                return;
            }
            // IgnoreResize makes the zero width and height ignored, so only the position changes.
            NativeMethods.SetWindowPos(hWnd, IntPtr.Zero, pt.X, pt.Y, 0, 0, SetWindowPosFlags.IgnoreResize | SetWindowPosFlags.DoNotActivate | SetWindowPosFlags.IgnoreZOrder);
        }

        /// <summary>
        /// This method does not wait for a handle, and the result of GetWindowRect is not checked,
        /// so call it only after the native window exists.
        /// </summary>
        public static System.Drawing.Rectangle GetWindowRectInPhysicalCoordinate(this Window window)
        {
            var hWnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            RECT rect = new();
            NativeMethods.GetWindowRect(hWnd, ref rect);
            return new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static void PlaceCenter(this Window window)
        {
            var hWnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            if (hWnd == IntPtr.Zero)
            {
                // 잠시후 윈도우가 만들어지면 그 때 작동
                window.SourceInitialized += (o, e) => { window.PlaceCenter(); };
                return;
            }

            // Screen.FromHandle picks the monitor holding most of the window, and WorkingArea
            // excludes the taskbar.
            var sourceScreen = System.Windows.Forms.Screen.FromHandle(hWnd);
            RECT rect = new RECT();
            NativeMethods.GetWindowRect(hWnd, ref rect);

            // Example: Left 0, Right 1920 and width 800 give x = (1920 - 800) / 2 = 560; a width
            // of 2000 gives -40, which Math.Max clamps to 0 so the left edge stays on screen.
            var x = Math.Max(sourceScreen.WorkingArea.Left, sourceScreen.WorkingArea.Left + (sourceScreen.WorkingArea.Right - sourceScreen.WorkingArea.Left - rect.Width) / 2);
            var y = Math.Max(sourceScreen.WorkingArea.Top, sourceScreen.WorkingArea.Top + (sourceScreen.WorkingArea.Bottom - sourceScreen.WorkingArea.Top - rect.Height) / 2);

            window.SetWindowLocationInPhysicalCoordinateNoResize(new System.Drawing.Point(x, y));
        }
    }
}
