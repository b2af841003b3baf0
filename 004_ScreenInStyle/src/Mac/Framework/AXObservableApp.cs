/*
 * Watches one application's accessibility element and reports focus changes as window objects. The
 * base class owns an observer that it creates for the application's process and attaches to a run
 * loop. Subscribing to ActiveWindowChanged registers the focused-window notification on that
 * observer. The native callback then reads FocusedWindow and passes the new window to the
 * handlers, and any native error during that read is dropped.
 */
using ScreenInStyle.Common;
using ScreenInStyle.Common.Mac;

namespace ScreenInStyle.Mac.Framework;

internal class AXObservableApp : AXObservableElement
{
    public int Pid { get; }
    public AXUIElementRef Element { get; }

    private event EventHandler<AXObservableWindow>? ActiveWindowChanged_;
    public event EventHandler<AXObservableWindow>? ActiveWindowChanged
    {
        add
        {
            // The native notification is registered only when HasReceiver reports no handler yet,
            // so later subscriptions do not add it again.
            if (!ActiveWindowChanged_.HasReceiver())
            {
                observer.AddNotification(Element, AXNotification.FocusedWindowChanged, IntPtr.Zero);
            }
            ActiveWindowChanged_ += value;
        }
        remove
        {
            ActiveWindowChanged_ -= value;
            // The notification is unregistered once the last handler leaves; if RemoveNotification
            // throws, the handler has already been removed.
            if (!ActiveWindowChanged_.HasReceiver())
            {
                observer.RemoveNotification(Element, AXNotification.FocusedWindowChanged);
            }
        }
    }
    /// <summary>
    /// Each read queries the focused window and builds a new AXObservableWindow with its own
    /// observer on the same run loop; a failed query throws AXErrorException.
    /// </summary>
    public AXObservableWindow FocusedWindow
    {
        get
        {
            IntPtr attr_value = IntPtr.Zero;
            NativeMethods.AXUIElementCopyAttributeValue(Element, AXAttributes.FocusedWindow, ref attr_value).ThrowIfError();
            return new(this, new AXUIElementRef(attr_value), associated_run_loop);
        }
    }

    /// <summary>
    /// Resolves the process id from the element before chaining to the main constructor; GetPid
    /// throws if the pid cannot be read.
    /// </summary>
    public AXObservableApp(AXUIElementRef element, CFRunLoop run_loop) : this(GetPid(element), element, run_loop) { }
    public AXObservableApp(int pid, CFRunLoop run_loop) : this(pid, CreateUIElementForApplication(pid), run_loop) { }
    public AXObservableApp(int pid, AXUIElementRef element, CFRunLoop run_loop) : base(pid, run_loop)
    {
        Pid = pid;
        Element = element;
        associated_run_loop = run_loop;
    }

    protected override void OnObserverCallback(IntPtr observer, IntPtr element, IntPtr notification, IntPtr context)
    {
        // Notification names are compared as text, and anything other than a focused-window change
        // is ignored.
        if (CoreFoundation.CFString.FromHandle(notification)?.ToString() == AXNotification.FocusedWindowChanged.ToString())
        {
            // AXException here, including AXErrorException from FocusedWindow, is dropped
            // silently; other exceptions from handlers are logged so they do not escape into the
            // native callback.
            try
            {
                ActiveWindowChanged_?.Invoke(this, FocusedWindow);
            }
            catch (AXException)
            {
            }
            catch (Exception ex)
            {
                logger_.Error(ex, "Unhandled exception!");
            }
        }
    }

    private static int GetPid(AXUIElementRef element)
    {
        NativeMethods.AXUIElementGetPid(element, out int pid).ThrowIfError();
        return pid;
    }

    private static AXUIElementRef CreateUIElementForApplication(int pid)
    {
        var attr_value = NativeMethods.AXUIElementCreateApplication(pid);
        if (attr_value == IntPtr.Zero)
        {
            throw new AXException("Failed to get value");
        }
        return new(attr_value);
    }

    private CFRunLoop associated_run_loop;

    private static readonly NLog.ILogger logger_ = NLog.LogManager.GetCurrentClassLogger();

    private class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern IntPtr AXUIElementCreateApplication(int pid);
        [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern AXError AXUIElementGetPid(nint element, out int pid);
        [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern AXError AXUIElementCopyAttributeValue(nint element, nint attribute, ref IntPtr cf_type);
    }
}
