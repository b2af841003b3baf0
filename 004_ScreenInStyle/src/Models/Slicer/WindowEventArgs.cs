using System;

namespace ScreenInStyle.Models.Slicer
{
    /// <summary>
    /// Names the top-level window a window event is about.
    /// </summary>
    public class WindowEventArgs : EventArgs
    {
        public IntPtr TargetHwnd { get; }

        public WindowEventArgs(IntPtr targetHwnd)
        {
            TargetHwnd = targetHwnd;
        }
    }
}
