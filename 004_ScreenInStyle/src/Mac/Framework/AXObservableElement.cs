/*
 * Base for accessibility watchers: each instance creates an observer for a process, attaches its
 * run loop source at construction and routes native callbacks to the derived OnObserverCallback.
 * AXObservableWindow builds on it to turn window-moved notifications into Point events. It
 * registers the native notification only while handlers are attached.
 */
using ScreenInStyle.Common;
using ScreenInStyle.Common.Mac;

namespace ScreenInStyle.Mac.Framework;

// AXObserverRefを保持して，CFRunLoopSourceの登録と，IDisposable実装を提供する
internal abstract class AXObservableElement : IDisposable
{
    protected AXObserverRef observer;
    protected AXObservableElement(int pid, CFRunLoop run_loop)
    {
        // The delegate targets the derived override before the derived constructor runs;
        // notifications are added only later through the derived event accessors, after fields
        // such as Element are set.
        observer = new(pid, OnObserverCallback);
        run_loop.AddSource(observer.RunLoopSource);
    }
    protected abstract void OnObserverCallback(IntPtr observer, IntPtr element, IntPtr notification, IntPtr context);

    #region IDisposable Support
    private bool disposedValue;    
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // Only an explicit Dispose releases the observer here; otherwise the observer's
                // own finalizer does the cleanup.
                observer.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}

// ウィンドウの移動を監視する
internal class AXObservableWindow : AXObservableElement
{
    public AXUIElementRef Element { get; }

    private event EventHandler<System.Drawing.Point>? Moved_;
    public event EventHandler<System.Drawing.Point>? Moved
    {
        add
        {
            if (!Moved_.HasReceiver())
            {
                observer.AddNotification(Element, AXNotification.WindowMoved, IntPtr.Zero);
            }
            Moved_ += value;
        }
        remove
        {
            Moved_ -= value;
            if (!Moved_.HasReceiver())
            {
                observer.RemoveNotification(Element, AXNotification.WindowMoved);
            }
        }
    }

    /// <summary>
    /// Only the application's pid is taken from app, so the window gets a separate observer for the
    /// same process.
    /// </summary>
    public AXObservableWindow(AXObservableApp app, AXUIElementRef element, CFRunLoop run_loop) : base(app.Pid, run_loop)
    {
        Element = element;
    }

    protected override void OnObserverCallback(IntPtr observer, IntPtr element, IntPtr notification, IntPtr context)
    {
        var notification_string = CoreFoundation.CFString.FromHandle(notification)?.ToString();
        // The notifying element is wrapped as it is, so the position is read from that element
        // rather than from Element.
        var element_ = new AXUIElementRef(element);
        if (notification_string == AXNotification.WindowMoved.ToString())
        {
            OnMoved(element_);
        }
    }

    private void OnMoved(AXUIElementRef element)
    {
        try
        {
            CoreGraphics.CGPoint? pos;
            try
            {
                pos = AX.GetPosition(element);
            }
            catch (AXErrorException e)
            {
                // ウィンドウの消失は通知されない
                logger_.Warn("Position unavailable: " + e.Message);
                return;
            }
            // Coordinates are truncated toward zero, so 120.9 becomes 120.
            Moved_?.Invoke(this, new System.Drawing.Point((int)pos.Value.X, (int)pos.Value.Y));
        }
        catch (Exception ex)
        {
            logger_.Error(ex, "Unhandled exception!");
        }
    }

    private static readonly NLog.ILogger logger_ = NLog.LogManager.GetCurrentClassLogger();
}
