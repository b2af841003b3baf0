/*
 * Wraps the native accessibility observer and UI element handles. AXUIElementRef reads, writes and
 * checks attributes, and throws AXErrorException on failure. AXObserverRef creates an observer for
 * a process and exposes its run loop source for attaching to a CFRunLoop. It records each
 * notification it adds under a lock, so Dispose can remove them all before releasing the handle.
 * After disposal, adding or removing notifications does nothing.
 */
using ScreenInStyle.Common.Mac;
using System.Runtime.InteropServices;

namespace ScreenInStyle.Mac.Framework;

internal record struct AXUIElementRef(nint Handle)
{
    /// <summary>
    /// Returns the raw attribute value handle; under the Core Foundation Copy rule the caller owns
    /// it.
    /// </summary>
    public nint CopyAttributeValue(nint attribute)
    {
        nint attr_value = IntPtr.Zero;
        NativeMethods.AXUIElementCopyAttributeValue(Handle, attribute, ref attr_value).ThrowIfError();
        return attr_value;
    }
    public void SetAttributeValue(nint attribute, AXValue cf_type)
    {
        NativeMethods.AXUIElementSetAttributeValue(Handle, attribute, (nint)cf_type).ThrowIfError();
    }
    /// <summary>
    /// Asks the native side whether the attribute can be written; a failure throws instead of
    /// returning false.
    /// </summary>
    public bool IsAttributeSettable(nint attribute)
    {
        bool settable = false;
        NativeMethods.AXUIElementIsAttributeSettable(Handle, attribute, ref settable).ThrowIfError();
        return settable;
    }

    public static implicit operator nint(AXUIElementRef element) => element.Handle;


    private class NativeMethods
    {
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern AXError AXUIElementCopyAttributeValue(nint element, nint attribute, ref nint cf_type);
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern AXError AXUIElementSetAttributeValue(nint ui_element, nint atribute, nint cf_type);
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern AXError AXUIElementIsAttributeSettable(nint element, nint attribute, ref bool settable);
    }
}

internal class AXObserverRef : IDisposable
{
    /// <summary>
    /// <see cref="AXObserverRef"/>にAXの通知を受け取るコールバック関数
    /// </summary>
    /// <param name="observer">対象の<see cref="AXObserverRef"/></param>
    /// <param name="element">通知のあったUI要素. <see cref="AXObserverAddNotification"/>で追加した <paramref name="element"/> である必要はない</param>
    /// <param name="notification">発生した通知. 文字列型の <see cref="CFString"/></param>
    /// <param name="context">ユーザー指定の引数</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AXObserverCallback(nint observer, nint element, nint notification, nint context);

    public nint Handle { get => Handle_; private set => Handle_ = value; }
    public nint RunLoopSource { get => RunLoopSource_; }


    #region native methods
    private class NativeMethods
    {
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern AXError AXObserverCreate(int pid, AXObserverCallback callback, ref nint out_observer);
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern nint AXObserverGetRunLoopSource(nint observer);
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern AXError AXObserverAddNotification(nint observer, nint element, nint notification, nint context);
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        public static extern AXError AXObserverRemoveNotification(nint observer, nint element, nint notification);
    }
    #endregion

    #region 共有情報
    private nint Handle_ = IntPtr.Zero;
    private nint RunLoopSource_;
    /// <summary>
    /// Record value equality lets Remove find an entry by its element handle and notification
    /// instance.
    /// </summary>
    private record NotificationData(AXUIElementRef Element, AXNotification Notification);
    private List<NotificationData> registered_notifications_ = [];

    private object observer_lock_ = new();
    /// <summary>
    /// Holding the delegate keeps it from being garbage collected while native code still holds its
    /// function pointer.
    /// </summary>
    private readonly AXObserverCallback callback_;
    #endregion

    public AXObserverRef(int pid, AXObserverCallback callback)
    {
        callback_ = callback;
        // The native call writes the new observer straight into Handle_; on failure it throws
        // before the run loop source is fetched.
        NativeMethods.AXObserverCreate(pid, callback_, ref Handle_).ThrowIfError();
        RunLoopSource_ = NativeMethods.AXObserverGetRunLoopSource(this);
    }

    public void AddNotification(AXUIElementRef element, AXNotification notification, nint context)
    {
        lock (observer_lock_)
        {
            // Calls after disposal are ignored, so a released handle is never used.
            if (disposedValue)
            {
                return;
            }
            NativeMethods.AXObserverAddNotification(this, element, notification, context).ThrowIfError();
            // The pair is recorded only after the native add succeeds, so a failed add leaves
            // nothing for Dispose to undo.
            registered_notifications_.Add(new NotificationData(element, notification));
        }
    }

    public void RemoveNotification(AXUIElementRef element, AXNotification notification)
    {
        lock (observer_lock_)
        {
            if (disposedValue)
            {
                return;
            }
            var err = NativeMethods.AXObserverRemoveNotification(this, element, notification);
            // A pair that was never registered is tolerated and its record is still removed; any
            // other error throws and leaves the record in place.
            if (err != AXError.NotificationNotRegistered)
            {
                err.ThrowIfError();
            }
            // List.Remove drops only the first equal entry.
            registered_notifications_.Remove(new NotificationData(element, notification));
        }
    }

    public void RegisterTo(CFRunLoop run_loop)
    {
        run_loop.AddSource(RunLoopSource);
    }


    public static implicit operator nint(AXObserverRef observer) => observer.Handle;

    #region IDisposable Support
    private bool disposedValue;

    protected virtual void Dispose(bool disposing)
    {
        lock (observer_lock_)
        {
            if (!disposedValue)
            {

                // A zero handle means creation never filled it, so there is nothing to unregister
                // or release.
                if (Handle != IntPtr.Zero)
                {
                    foreach (var (element, notification) in registered_notifications_)
                    {
                        // Removal errors are ignored here, so every recorded pair is tried before
                        // the handle is released.
                        NativeMethods.AXObserverRemoveNotification(this, element, notification);
                    }
                    registered_notifications_.Clear();
                    CF.CFRelease(Handle);
                    Handle = IntPtr.Zero;
                }
                disposedValue = true;
            }
        }
    }

    /// <summary>
    /// Runs the same cleanup, including the native removals, when Dispose was never called.
    /// </summary>
    ~AXObserverRef()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
