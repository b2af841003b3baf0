using System;
using System.Runtime.InteropServices;

namespace ScreenInStyle.Win32
{
    [Flags]
    public enum DwmBlurBehind : uint
    {
        Enable = 0x00000001,
        BlurRegion = 0x00000002,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DWM_BLURBEHIND
    {
        public DwmBlurBehind dwFlags;
        public bool fEnable;
        public IntPtr hRgnBlur;
        public bool fTransitionOnMaximized;
    }
}
