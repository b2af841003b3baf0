using System;

namespace ScreenInStyle.Win32.Helpers
{
    /// <summary>
    /// Rectangular GDI region, deleted on Dispose.
    /// </summary>
    public sealed class Hrgn : IDisposable
    {
        public IntPtr Handle { get; private set; }

        public Hrgn(int left, int top, int right, int bottom)
        {
            Handle = NativeMethods.CreateRectRgn(left, top, right, bottom);
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                NativeMethods.DeleteObject(Handle);
                Handle = IntPtr.Zero;
            }
        }
    }
}
