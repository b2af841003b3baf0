/*
 * Reports the client-area size of the active MAUI window on Windows: PrimaryScreen returns a new
 * Screen, and Bounds fetches the window handle, asks user32's GetClientRect for the client
 * rectangle, and substitutes 1200 by 600 when either extent is zero.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Maui.Platform;

namespace Scs.Screens
{
    public class Screen
    {
        static public Screen PrimaryScreen
        {
            get { return new Screen(); }
        }

        public Bounds Bounds
        {
            get
            {
                IntPtr hwnd = MauiWinUIApplication.Current.ActiveMainWindow.GetWindowHandle();
                _ = GetClientRect(hwnd, out var clientRect);
                // The boolean result is discarded, so a zero right or bottom is the only failure
                // check.
                if (clientRect.right == 0 || clientRect.bottom == 0)
                    clientRect = new RECT { left = 0, top = 0, right = 1200, bottom = 600 };
                // Client coordinates start at 0,0, so right and bottom give width and height.
                return new Bounds() { Width = clientRect.right, Height = clientRect.bottom };
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        #region Structure

        /// <summary>
        /// Sequential layout matches the native RECT that GetClientRect fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;           // x position of upper-left corner
            public int top;            // y position of upper-left corner
            public int right;          // x position of lower-right corner
            public int bottom;         // y position of lower-right corner
        }

        #endregion


    }
}
