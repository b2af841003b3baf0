using System.Runtime.InteropServices;
using CoreGraphics;
using ScreenInStyle.Common.Mac;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.SystemUtils;

/// <summary>
/// The mouse cursor (CoreGraphics, top-left origin of the primary screen).
/// </summary>
internal class Mouse : IMouse
{
    public System.Drawing.Point Position
    {
        get
        {
            var cg_event = NativeMethods.CGEventCreate(IntPtr.Zero);
            var location = NativeMethods.CGEventGetLocation(cg_event);
            CF.CFRelease(cg_event);
            return new System.Drawing.Point((int)location.X, (int)location.Y);
        }
        set => NativeMethods.CGWarpMouseCursorPosition(new CGPoint(value.X, value.Y));
    }

    private static class NativeMethods
    {
        [DllImport(LibPath.LIB_PATH_COREGRAPHICS)]
        public static extern IntPtr CGEventCreate(IntPtr source);

        [DllImport(LibPath.LIB_PATH_COREGRAPHICS)]
        public static extern CGPoint CGEventGetLocation(IntPtr cg_event);

        [DllImport(LibPath.LIB_PATH_COREGRAPHICS)]
        public static extern int CGWarpMouseCursorPosition(CGPoint new_cursor_position);
    }
}
