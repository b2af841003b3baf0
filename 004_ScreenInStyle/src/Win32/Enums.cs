using System;

namespace ScreenInStyle.Win32
{
    public enum DwmWindowAttribute
    {
        ExtendedFrameBounds = 9,
    }

    [Flags]
    public enum SetWindowPosFlags : uint
    {
        IgnoreResize = 0x0001,
        IgnoreZOrder = 0x0004,
        DoNotActivate = 0x0010,
    }

    public enum MonitorDefaultTo
    {
        Nearest = 2,
    }

    public enum DpiType
    {
        Effective = 0,
    }
}
