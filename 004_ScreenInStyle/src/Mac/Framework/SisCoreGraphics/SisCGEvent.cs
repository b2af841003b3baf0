using System.Runtime.InteropServices;

namespace ScreenInStyle.Mac.Framework.SisCoreGraphics;

/// <summary>
/// Holds a raw CGEvent handle without retaining or releasing it, so the handle must stay valid
/// while this object is used.
/// </summary>
internal class SisCGEvent
{
    #region Native field declarations

    public enum Field : uint
    {
        /// <summary>
        /// Passed unchanged to CGEventGetIntegerValueField, so it must equal the CoreGraphics field
        /// index for the keyboard keycode.
        /// </summary>
        KeyboardEventKeycode = 9
    }

    #endregion

    public SisCGEvent(nint handle)
    {
        handle_ = handle;
        // A zero handle is rejected at construction, so no wrapper exists for a missing event.
        CheckHandle();
    }

    public long GetIntegerValueField(Field field)
    {
        CheckHandle();

        return NativeMethods.CGEventGetIntegerValueField(handle_, field);
    }

    private void CheckHandle()
    {
        if (handle_ == IntPtr.Zero) {
            throw new InvalidOperationException("CGEvent is not initialized.");
        }
    }

    private readonly IntPtr handle_;

    /// <summary>
    /// Native methods for CoreGraphics.
    /// </summary>
    private class NativeMethods
    {
        /// <summary>
        /// Gets the integer value field of an event.
        /// </summary>
        /// <param name="evt">Event reference.</param>
        /// <param name="field">Field to get.</param>
        /// <returns>Integer value of the field.</returns>
        [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics")]
        public extern static long CGEventGetIntegerValueField(nint evt, Field field);
    }
}
