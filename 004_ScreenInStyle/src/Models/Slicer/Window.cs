/*
 * Wraps a native window handle so the window can be moved onto a target rectangle on a screen.
 * Place reads and writes the restored rectangle through the window placement API, and IsPlaceable
 * checks for a sizing border and for elevation. PlaceTo uses CorrectWindowSize to turn the target
 * into a placement rectangle that compensates for the invisible frame and the working area offset.
 * Instances compare by handle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ScreenInStyle.Common;
using ScreenInStyle.Win32;

namespace ScreenInStyle.Models.Slicer {

    public class Window {

        /// <summary>
        /// handle of mainwindow.
        /// </summary>
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// location and size of the window
        /// Does not fully work as the windows' bounding rectangle on the screen is other than the window's rectangle
        /// (e.g. 3 pixels each on the left and the right)
        /// </summary>
        public Rectangle Place {
            // Returns the normal (restored) rectangle, so a maximized or minimized window still
            // reports its restored size and place.
            get {
                var wp = new WINDOWPLACEMENT();
                NativeMethods.GetWindowPlacement(this.Handle, ref wp);
                return new Rectangle(
                    wp.NormalPosition.Left,
                    wp.NormalPosition.Top,
                    wp.NormalPosition.Width,
                    wp.NormalPosition.Height
                );
            }

            private set {
                // The current placement is read first so that only NormalPosition changes and the
                // other placement fields are written back as they were.
                var wp = new WINDOWPLACEMENT();
                NativeMethods.GetWindowPlacement(this.Handle, ref wp);
                wp.NormalPosition = new RECT(value.Left, value.Top, value.Right, value.Bottom);
                NativeMethods.SetWindowPlacement(this.Handle, ref wp);
                NativeMethods.SetWindowPlacement(this.Handle, ref wp); // It's done twice to the second time resizing(probably), because when direcly you try to place window on clicking the sliced area.
            }
        }

        /// <summary>
        /// The window is placeable when it has a sizing border and SiS is elevated or the window is not elevated
        /// </summary>
        public bool IsPlaceable {
            get {
                const int WS_THICKFRAME = 0x00040000;

                int styles = NativeMethods.GetWindowLongPtr(Handle, NativeMethods.GWL_STYLE).ToInt32();
                int exStyle = NativeMethods.GetWindowLongPtr(Handle, NativeMethods.GWL_EXSTYLE).ToInt32();

                var isResizable = ((styles & WS_THICKFRAME) == WS_THICKFRAME);
                // The window counts as a target when this process is elevated or when the window
                // itself is not elevated.
                var isOnlyTarget = ScreenInStyle.Common.SystemUtils.IsSisElevated() || !ScreenInStyle.Common.SystemUtils.IsWindowElevated(this.Handle);

                return isResizable && isOnlyTarget;
            }
        }


        public Window(IntPtr hwnd) {
            this.Handle = hwnd;
        }

        /// <summary>
        /// The rectangle is computed again after the first move because CorrectWindowSize reads the
        /// window's current frame. The window is placed a second time only if that result changed.
        /// </summary>
        public void PlaceTo(Rectangle target, Screen targetScreen) {
            var before = this.CorrectWindowSize(target, targetScreen);
            this.Place = before;

            var after = this.CorrectWindowSize(target, targetScreen);
            if (before != after) {
                this.Place = after;
            }
        }

        private Rectangle CorrectWindowSize(Rectangle target, Screen targetScreen) {
            // Placement positions are in workspace coordinates, so the target is shifted by the
            // working area's offset from the screen edge. For example, it is shifted by 40 when a
            // 40-pixel taskbar sits on the left.
            var offset = targetScreen.WorkingArea.X - targetScreen.Bounds.X;
            var offsetY = targetScreen.WorkingArea.Y - targetScreen.Bounds.Y;
            target.X -= offset;
            target.Y -= offsetY;

            NativeMethods.DwmGetWindowAttribute(this.Handle, DwmWindowAttribute.ExtendedFrameBounds,
                out var bound, Marshal.SizeOf(typeof(RECT)));
            var rect = new RECT();
            NativeMethods.GetWindowRect(this.Handle, ref rect);
            // The gaps between the DWM visible frame and the full window rectangle are applied in
            // reverse. With gaps of 7 on the left and -7 on the right and bottom, a target
            // spanning x 100 to 900 and down to y 600 gives left 93, right 907 and bottom 607; top
            // is not adjusted.
            var awareLeft = bound.Left - rect.Left;
            var awareRight = bound.Right - rect.Right;
            var awareBottom = bound.Bottom - rect.Bottom;

            var left = target.Left - awareLeft;
            var right = target.Right - awareRight;
            var top = target.Top;
            var bottom = target.Bottom - awareBottom;

            var env = ScreenInStyle.Common.SystemUtils.IsPerMonitorAwareWindowContext(this.Handle);
            var eDPIunification = ScreenInStyle.Common.SystemUtils.IsSingleDpiEnvironment();
            // Only a window that is not per-monitor aware, in an environment without a single DPI,
            // is clamped to the target screen's bounds, shifted by the working area offset.
            if (!env && !eDPIunification) {
                var screenOffset = new System.Drawing.Point(targetScreen.WorkingArea.X - targetScreen.Bounds.X, targetScreen.WorkingArea.Y - targetScreen.Bounds.Y);
                left = Math.Max(left, targetScreen.Bounds.Left - screenOffset.X);
                right = Math.Min(right, targetScreen.Bounds.Right - screenOffset.X);
                top = Math.Max(top, targetScreen.Bounds.Top);
                bottom = Math.Min(bottom, targetScreen.Bounds.Bottom - screenOffset.Y);
            }

            return new Rectangle(left, top, right - left, bottom - top);
        }


        #region Object Equality Override

        /// <summary>
        /// Compares a Window directly with a raw handle, using the same handle-only equality as
        /// Equals and GetHashCode.
        /// </summary>
        public static bool operator ==(Window win, IntPtr hwnd) {
            return EqualityComparer<IntPtr>.Default.Equals(win.Handle, hwnd);
        }

        public static bool operator !=(Window win, IntPtr hwnd) {
            return !(win == hwnd);
        }

        public override bool Equals(object obj) {
            return obj is Window window &&
                   EqualityComparer<IntPtr>.Default.Equals(Handle, window.Handle);
        }

        public override int GetHashCode() {
            return -1380679878 + this.Handle.GetHashCode();
        }
        #endregion
    }
}
