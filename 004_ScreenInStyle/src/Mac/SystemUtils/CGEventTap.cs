using System;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using NLog;
using ObjCRuntime;
using ScreenInStyle.Mac.Framework;

namespace ScreenInStyle.Mac.SystemUtils
{
    /// <summary>
    /// Per-event data for handlers. Calling InterceptEvent makes the tap drop the event instead of
    /// passing it on.
    /// </summary>
    class CGEventTapEventArgs
    {
        public CGEventTapEventArgs(IntPtr Proxy, CGEventType Type, IntPtr EventRef)
        {
            this.Proxy = Proxy;
            this.Type = Type;
            this.EventRef = EventRef;
        }

        public IntPtr Proxy { get; }
        public CGEventType Type { get; }
        public IntPtr EventRef { get; }
        public bool Intercept { get; private set; } = false;
        public void InterceptEvent() => Intercept = true;
    }

    /// <summary>
    /// Wraps a Core Graphics event tap on the main run loop. Enabled records what the caller asked
    /// for, while Active also requires that a tap actually exists, which fails when creation
    /// failed.
    /// </summary>
    class CGEventTap : IDisposable
    {
        /// <summary>
        /// Creates a new <see cref="CGEventTap"/>
        /// </summary>
        private CGEventTap()
        {
            // The delegate is kept in a field so it stays referenced for as long as native code
            // may call it.
            callback_ = OnEventReceived;
            run_loop_ = CFRunLoop.Main;
        }

        /// <summary>
        /// Creates a new <see cref="CGEventTap"/>
        /// </summary>
        /// 
        /// <param name="location">A value specifying the location of the event tap</param>
        /// <param name="placement">A value specifying the placement of the event tap with respect to other event taps already installed at the same location</param>
        /// <param name="options">A value specifying the behavior of the event tap</param>
        /// <param name="mask">The mask specifying the types of events that can be sent to the event tap</param>
        public CGEventTap(CGEventTapLocation location, CGEventTapPlacement placement, CGEventTapOptions options, CGEventMask mask) : this()
        {
            location_ = location;
            placement_ = placement;
            options_ = options;
            mask_ = mask;
        }

        /// <summary>
        /// Start monitoring input events.
        /// </summary>
        public void Enable()
        {
            Enabled = true;
            EnableImpl();
        }

        /// <summary>
        /// Stop monitoring input events.
        /// </summary>
        public void Disable()
        {
            Enabled = false;
            DisableImpl();
        }

        /// <summary>
        /// True if the user has requested to monitor input events; otherwise False.
        /// </summary>
        public bool Enabled { get; private set; } = false;

        /// <summary>
        /// True if the system is monitoring input events; otherwise False.
        /// </summary>
        public bool Active => Enabled && event_tap_ is not null;

        private void EnableImpl()
        {
            // Enabling twice keeps the existing tap.
            if (event_tap_ is not null) return;

            // Throws PlatformNotSupportedException below macOS 11 or Mac Catalyst 15, before
            // anything is registered.
            EnsurePlatformSupport();

            // The observer is registered even if creating the tap then fails, so a later
            // accessibility change can retry through Restart.
            EnableAccessibilityObserver();

            // Create an event tap
            var event_tap = CGEvent.CreateTap(location_, placement_, options_, mask_, callback_, IntPtr.Zero);

            // When creation fails, only a log entry is written; the tap stays absent and Active
            // stays false.
            if (event_tap is not null)
            {
                event_tap_ = event_tap;
                event_tap_source_ = event_tap_.CreateRunLoopSource();
                // Common modes keep the tap serviced in every common run-loop mode, not just the
                // default one.
                run_loop_.AddSource(event_tap_source_, CFRunLoop.ModeCommon);
                logger_.Info("CGEventTap started.");
            }
            else
            {
                logger_.Error("Failed to create CGEventTap.");
            }
        }

        private void DisableImpl()
        {
            if (event_tap_ is null) return;

            // Order: stop delivery, detach from the run loop, then invalidate and release the
            // port.
            DisableAccessibilityObserver();
            CGEvent.TapDisable(event_tap_);
            run_loop_?.RemoveSource(event_tap_source_, CFRunLoop.ModeCommon);
            event_tap_.Invalidate();
            event_tap_.Dispose();
            event_tap_ = null;
            logger_.Info("CGEventTap stopped.");
        }

        /// <summary>
        /// Called when tap is disabled by time out. Restart tap to reactivate it.
        /// </summary>
        private void Restart()
        {
            DisableImpl();
            // Checked after teardown, so a tap the caller has disabled stays down.
            if (!Enabled) return;
            System.Threading.Thread.Sleep(100);

            //Check if needed to stop and start the tap.
            if (AX.IsProcessTrusted(false))
            {
                EnableImpl();
            }
            else
            {
                logger_.Error("Accessibility API is not enabled.");
            }
        }

        private IntPtr OnEventReceived(IntPtr proxy, CGEventType type, IntPtr event_ref, IntPtr refcon)
        {
            // Restart tap if time-out
            if (type == CGEventType.TapDisabledByTimeout)
            {
                logger_.Info("CGEventTap disabled by timeout.");
                Restart();
                return event_ref;
            }
            else if (type == CGEventType.TapDisabledByUserInput)
            {
                logger_.Info("CGEventTap disabled by user input.");
                return event_ref;
            }

            try
            {
                var args = new CGEventTapEventArgs(proxy, type, event_ref);
                EventReceived?.Invoke(this, args);
                // For an active tap, returning zero drops the event. Every other path passes the
                // original event on unchanged.
                if (args.Intercept)
                {
                    // Discard this event.
                    return IntPtr.Zero;
                }
            }
            catch (Exception e)
            {
                // Handler exceptions are caught so none reach the native callback; the event then
                // passes through.
                logger_.Error($"Exception occurred in an event handler: {e.Message}");
            }

            return event_ref;
        }

        /// <summary>
        /// Called when the event is received.
        /// </summary>
        public event EventHandler<CGEventTapEventArgs>? EventReceived;

        /// <summary>
        /// The guard attributes let the platform analyzer treat code after this check as
        /// version-safe.
        /// </summary>
        [System.Runtime.Versioning.SupportedOSPlatformGuard("macos11.0")]
        [System.Runtime.Versioning.SupportedOSPlatformGuard("maccatalyst15.0")]
        private static bool IsSupported => OperatingSystem.IsMacOSVersionAtLeast(11) || OperatingSystem.IsMacCatalystVersionAtLeast(15);

        private void EnsurePlatformSupport()
        {
            if (!IsSupported) throw new PlatformNotSupportedException("Not supported on this platform.");
        }

        private void EnableAccessibilityObserver()
        {
            if (accessibility_observer_ is not null) return;

            // Fires when the accessibility trust setting changes, and the tap is rebuilt to follow
            // it.
            accessibility_observer_ = NSDistributedNotificationCenter.DefaultCenter.AddObserver(
                         new NSString("com.apple.accessibility.api"),
                         _ =>
                         {
                             logger_.Info("Accessibility API status changed.");
                             Restart();
                         }
                     );
        }

        private void DisableAccessibilityObserver()
        {
            if (accessibility_observer_ is null) return;

            NSDistributedNotificationCenter.DefaultCenter.RemoveObserver(accessibility_observer_);
            accessibility_observer_ = null;
        }

        private readonly CGEvent.CGEventTapCallback callback_;
        private readonly CFRunLoop run_loop_;
        private CFMachPort? event_tap_ = null;
        private CFRunLoopSource? event_tap_source_ = null;
        private NSObject? accessibility_observer_ = null;

        private readonly CGEventTapLocation location_;
        private readonly CGEventTapPlacement placement_;
        private readonly CGEventTapOptions options_;
        private readonly CGEventMask mask_;

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Both the explicit and the finalizer path call Disable, which removes the tap, its
        /// run-loop source and the observer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Disable();

                disposedValue = true;
            }
        }

        ~CGEventTap()
        {
            // Do not modify this code.
            Dispose(false);
        }

        public void Dispose()
        {
            // Do not modify this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private static readonly Logger logger_ = LogManager.GetCurrentClassLogger();
    }
}
