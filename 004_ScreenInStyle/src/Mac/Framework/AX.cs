using System.Runtime.InteropServices;
using CoreGraphics;
using ScreenInStyle.Common.Mac;

namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// Accessibility (ApplicationServices) helpers: process trust and window position and size.
/// </summary>
internal static class AX
{
    /// <summary>
    /// True when this process may control other applications' windows. With <paramref name="prompt"/>
    /// the system asks the user to grant the permission.
    /// </summary>
    public static bool IsProcessTrusted(bool prompt)
    {
        var lib = NativeLibrary.Load(LibPath.LIB_PATH_APPLICATIONSERVICE);
        var prompt_key = Marshal.ReadIntPtr(NativeLibrary.GetExport(lib, "kAXTrustedCheckOptionPrompt"));
        var value = Marshal.ReadIntPtr(NativeLibrary.GetExport(NativeLibrary.Load(LibPath.LIB_PATH_COREFOUNDATION), prompt ? "kCFBooleanTrue" : "kCFBooleanFalse"));
        var options = NativeMethods.CFDictionaryCreateMutable(IntPtr.Zero, 1, IntPtr.Zero, IntPtr.Zero);
        try
        {
            NativeMethods.CFDictionarySetValue(options, prompt_key, value);
            return NativeMethods.AXIsProcessTrustedWithOptions(options);
        }
        finally
        {
            CF.CFRelease(options);
        }
    }

    public static CGPoint GetPosition(AXUIElementRef element)
    {
        var point = new CGPoint();
        var ax_value = element.CopyAttributeValue(AXAttributes.Position);
        var ok = NativeMethods.AXValueGetValue(ax_value, AXValueType.CGPoint, ref point);
        CF.CFRelease(ax_value);
        return ok ? point : throw new AXException("Failed to get value");
    }

    public static CGSize GetSize(AXUIElementRef element)
    {
        var size = new CGSize();
        var ax_value = element.CopyAttributeValue(AXAttributes.Size);
        var ok = NativeMethods.AXValueGetValue(ax_value, AXValueType.CGSize, ref size);
        CF.CFRelease(ax_value);
        return ok ? size : throw new AXException("Failed to get value");
    }

    public static void SetPosition(AXUIElementRef element, CGPoint position)
        => SetValue(element, AXAttributes.Position, NativeMethods.AXValueCreate(AXValueType.CGPoint, ref position));

    public static void SetSize(AXUIElementRef element, CGSize size)
        => SetValue(element, AXAttributes.Size, NativeMethods.AXValueCreate(AXValueType.CGSize, ref size));

    private static void SetValue(AXUIElementRef element, AXAttributes attribute, IntPtr ax_value)
    {
        if (ax_value == IntPtr.Zero)
        {
            throw new AXException("Failed to create value");
        }
        try
        {
            element.SetAttributeValue(attribute, new AXValue(ax_value));
        }
        finally
        {
            CF.CFRelease(ax_value);
        }
    }

    private static class NativeMethods
    {
        [DllImport(LibPath.LIB_PATH_APPLICATIONSERVICE)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool AXIsProcessTrustedWithOptions(IntPtr options);

        [DllImport(LibPath.LIB_PATH_APPLICATIONSERVICE)]
        public static extern IntPtr AXValueCreate(AXValueType type, ref CGPoint value);

        [DllImport(LibPath.LIB_PATH_APPLICATIONSERVICE)]
        public static extern IntPtr AXValueCreate(AXValueType type, ref CGSize value);

        [DllImport(LibPath.LIB_PATH_APPLICATIONSERVICE)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool AXValueGetValue(IntPtr value, AXValueType type, ref CGPoint out_value);

        [DllImport(LibPath.LIB_PATH_APPLICATIONSERVICE)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool AXValueGetValue(IntPtr value, AXValueType type, ref CGSize out_value);

        [DllImport(LibPath.LIB_PATH_COREFOUNDATION)]
        public static extern IntPtr CFDictionaryCreateMutable(IntPtr allocator, long capacity, IntPtr key_callbacks, IntPtr value_callbacks);

        [DllImport(LibPath.LIB_PATH_COREFOUNDATION)]
        public static extern void CFDictionarySetValue(IntPtr dict, IntPtr key, IntPtr value);
    }
}
