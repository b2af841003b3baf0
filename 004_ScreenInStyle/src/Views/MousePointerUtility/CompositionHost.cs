using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Windows.UI.Composition;
using Windows.UI.Composition.Desktop;
using WinRT;

namespace ScreenInStyle.Views.MousePointerUtility;

/// <summary>
/// Hosts Windows.UI.Composition visuals in WPF: a child window whose desktop window target shows
/// Child. The Compositor exists from construction on, so visuals can be built before the host
/// window is; it needs a DispatcherQueue on the creating thread and makes one if there is none.
/// </summary>
public sealed class CompositionHost : HwndHost
{
    private const int WS_CHILD = 0x40000000;
    private const int WS_VISIBLE = 0x10000000;
    private const int DQTYPE_THREAD_CURRENT = 2;
    private const int DQTAT_COM_STA = 2;

    private readonly double hostWidth;
    private readonly double hostHeight;
    private IntPtr dispatcherQueueController = IntPtr.Zero;
    private DesktopWindowTarget? target;
    private Visual? child;

    public Compositor Compositor { get; }

    /// <summary>
    /// The root visual shown in the host window.
    /// </summary>
    public Visual? Child
    {
        get => child;
        set
        {
            child = value;
            if (target != null)
            {
                target.Root = child;
            }
        }
    }

    public CompositionHost(double width, double height)
    {
        hostWidth = width;
        hostHeight = height;

        if (Windows.System.DispatcherQueue.GetForCurrentThread() == null)
        {
            var options = new DispatcherQueueOptions
            {
                dwSize = Marshal.SizeOf<DispatcherQueueOptions>(),
                threadType = DQTYPE_THREAD_CURRENT,
                apartmentType = DQTAT_COM_STA,
            };
            Marshal.ThrowExceptionForHR(CreateDispatcherQueueController(options, out dispatcherQueueController));
        }

        Compositor = new Compositor();
    }

    protected override HandleRef BuildWindowCore(HandleRef hwndParent)
    {
        IntPtr hwnd = CreateWindowEx(0, "static", string.Empty, WS_CHILD | WS_VISIBLE,
            0, 0, (int)hostWidth, (int)hostHeight, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

        var interop = Compositor.As<ICompositorDesktopInterop>();
        Marshal.ThrowExceptionForHR(interop.CreateDesktopWindowTarget(hwnd, false, out IntPtr targetPtr));
        target = DesktopWindowTarget.FromAbi(targetPtr);
        Marshal.Release(targetPtr);
        target.Root = child;

        return new HandleRef(this, hwnd);
    }

    protected override void DestroyWindowCore(HandleRef hwnd)
    {
        target?.Dispose();
        target = null;
        DestroyWindow(hwnd.Handle);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            Compositor.Dispose();
        }
        if (dispatcherQueueController != IntPtr.Zero)
        {
            Marshal.Release(dispatcherQueueController);
            dispatcherQueueController = IntPtr.Zero;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct DispatcherQueueOptions
    {
        public int dwSize;
        public int threadType;
        public int apartmentType;
    }

    [ComImport]
    [Guid("29E691FA-4567-4DCA-B319-D0F207EB6807")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ICompositorDesktopInterop
    {
        [PreserveSig]
        int CreateDesktopWindowTarget(IntPtr hwndTarget, [MarshalAs(UnmanagedType.Bool)] bool isTopmost, out IntPtr result);
    }

    [DllImport("CoreMessaging.dll")]
    private static extern int CreateDispatcherQueueController(DispatcherQueueOptions options, out IntPtr dispatcherQueueController);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle,
        int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

    [DllImport("user32.dll")]
    private static extern bool DestroyWindow(IntPtr hwnd);
}
