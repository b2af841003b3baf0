using System.Runtime.InteropServices;
using CoreGraphics;
using ScreenInStyle.Common.Mac;
using ScreenInStyle.Mac.Framework;
using ScreenInStyle.Mac.SystemUtils;
using ScreenInStyleCommon.SystemUtils;
using Point = System.Drawing.Point;

namespace ScreenInStyle.Slicer;

/// <summary>
/// Watches mouse buttons with an event tap. While the left button is down, the focused window of
/// the frontmost application is observed through accessibility; its first move starts a drag,
/// and releasing the button ends it.
/// </summary>
internal class SlicerEventObserver(IMouse mouse) : ISlicerEventObserver
{
    public event EventHandler<WindowDragStartedEventArgs>? WindowDragStarted;
    public event EventHandler<WindowMovedEventArgs>? WindowMoved;
    public event EventHandler<WindowDragEndedEventArgs>? WindowDragEnded;
    public event EventHandler? RightMouseDown;

    /// <summary>
    /// kCGEventLeftMouseDown (1), kCGEventLeftMouseUp (2), kCGEventRightMouseDown (3).
    /// </summary>
    private const CGEventMask EventMaskMouseButtons = (CGEventMask)((1L << 1) | (1L << 2) | (1L << 3));

    public void RegisterAll()
    {
        lock (locker_)
        {
            if (tap_ != null)
            {
                return;
            }
            run_loop_ = new CFRunLoop();
            tap_ = new CGEventTap(CGEventTapLocation.Session, CGEventTapPlacement.HeadInsert, CGEventTapOptions.Default, EventMaskMouseButtons);
            tap_.EventReceived += OnEventReceived;
            tap_.Enable();
        }
    }

    public void UnregisterAll()
    {
        lock (locker_)
        {
            EndWindowObservation();
            tap_?.Disable();
            tap_?.Dispose();
            tap_ = null;
            run_loop_?.Stop();
            run_loop_ = null;
        }
    }

    public void RequestPermission()
    {
        if (!AX.IsProcessTrusted(true))
        {
            logger_.Warn("Accessibility permission is not granted.");
        }
    }

    public Point GetMousePosition() => mouse.Position;

    public bool IsShiftKeyDown()
        => (NativeMethods.CGEventSourceFlagsState(CombinedSessionState) & MaskShift) != 0;

    private void OnEventReceived(object? sender, CGEventTapEventArgs e)
    {
        switch ((int)e.Type)
        {
            case 1:
                StartWindowObservation();
                break;
            case 2:
                EndWindowObservation();
                break;
            case 3:
                RightMouseDown?.Invoke(this, EventArgs.Empty);
                break;
        }
    }

    private void StartWindowObservation()
    {
        lock (locker_)
        {
            EndWindowObservation();
            var pid = NSWorkspace.Global?.FrontmostApplication?.ProcessIdentifier;
            if (pid is not int app_pid || run_loop_ == null)
            {
                return;
            }
            try
            {
                using var app = new AXObservableApp(app_pid, run_loop_);
                var observed = app.FocusedWindow;
                var window = new Window(new NativeWindow(observed.Element.Handle));
                observed.Moved += (_, position) =>
                {
                    if (dragging_window_ == null)
                    {
                        dragging_window_ = window;
                        WindowDragStarted?.Invoke(this, new WindowDragStartedEventArgs(window));
                    }
                    WindowMoved?.Invoke(this, new WindowMovedEventArgs(window, position));
                };
                observed_window_ = observed;
            }
            catch (AXException ex)
            {
                // No focused window (desktop, menu bar): nothing can be dragged.
                logger_.Debug($"No window to observe: {ex.Message}");
            }
        }
    }

    private void EndWindowObservation()
    {
        lock (locker_)
        {
            observed_window_?.Dispose();
            observed_window_ = null;
            if (dragging_window_ is IWindow window)
            {
                dragging_window_ = null;
                WindowDragEnded?.Invoke(this, new WindowDragEndedEventArgs(window));
            }
        }
    }

    /// <summary>
    /// kCGEventSourceStateCombinedSessionState, kCGEventFlagMaskShift.
    /// </summary>
    private const int CombinedSessionState = 0;
    private const ulong MaskShift = 0x20000;

    private readonly object locker_ = new();
    private CGEventTap? tap_;
    private CFRunLoop? run_loop_;
    private AXObservableWindow? observed_window_;
    private IWindow? dragging_window_;

    private static readonly NLog.ILogger logger_ = NLog.LogManager.GetCurrentClassLogger();

    private static class NativeMethods
    {
        [DllImport(LibPath.LIB_PATH_COREGRAPHICS)]
        public static extern ulong CGEventSourceFlagsState(int state_id);
    }
}
