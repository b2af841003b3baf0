// Stands in for CoreGraphics of the Apple bindings: geometry structs and the event-tap API (this host's window server sends no input events).
using CoreFoundation;

namespace CoreGraphics;

public struct CGPoint
{
    public CGPoint(nfloat x, nfloat y)
    {
        X = x;
        Y = y;
    }

    public CGPoint(double x, double y) : this((nfloat)x, (nfloat)y) { }

    public nfloat X { get; set; }

    public nfloat Y { get; set; }
}

public struct CGSize
{
    public CGSize(nfloat width, nfloat height)
    {
        Width = width;
        Height = height;
    }

    public CGSize(double width, double height) : this((nfloat)width, (nfloat)height) { }

    public nfloat Width { get; set; }

    public nfloat Height { get; set; }

    public override string ToString() => $"{{Width={Width}, Height={Height}}}";
}

public struct CGRect
{
    public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public CGRect(double x, double y, double width, double height)
        : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }

    public nfloat X { get; set; }

    public nfloat Y { get; set; }

    public nfloat Width { get; set; }

    public nfloat Height { get; set; }

    public CGPoint Location
    {
        get => new CGPoint(X, Y);
        set
        {
            X = value.X;
            Y = value.Y;
        }
    }
}

public enum CGEventType : uint
{
    TapDisabledByTimeout = 0xFFFFFFFE,
    TapDisabledByUserInput = 0xFFFFFFFF,
}

[Flags]
public enum CGEventMask : ulong
{
}

public enum CGEventTapLocation : uint
{
    Session = 1,
}

public enum CGEventTapPlacement : uint
{
    HeadInsert = 0,
}

public enum CGEventTapOptions : uint
{
    Default = 0,
}

public static class CGEvent
{
    public delegate IntPtr CGEventTapCallback(IntPtr tapProxyEvent, CGEventType eventType, IntPtr eventRef, IntPtr userInfo);

    /// <summary>
    /// Creates an enabled tap for the events in the mask. The window server of this host has no
    /// input devices, so the callback is never called.
    /// </summary>
    public static CFMachPort? CreateTap(CGEventTapLocation location, CGEventTapPlacement place, CGEventTapOptions options, CGEventMask mask, CGEventTapCallback cback, IntPtr data)
    {
        return new CFMachPort { Enabled = true };
    }

    public static void TapDisable(CFMachPort machPort)
    {
        machPort.Enabled = false;
    }
}
