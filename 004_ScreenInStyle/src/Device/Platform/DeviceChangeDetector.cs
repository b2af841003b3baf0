/*
 * Watches for USB devices with one vendor ID being attached or removed, and for screen
 * configuration changes, and raises .NET events for each. Initialize creates an IOKit notification
 * port, connects it to a dispatch queue and the current run loop, and registers first-match and
 * terminated notifications whose iterators are drained at once. Native callbacks drain their
 * iterator again and raise DeviceChanged only when objects were returned. Screen changes come
 * through an NSNotificationCenter observer. Initialize and Terminate share a lock and a flag, so
 * repeated calls return early; Terminate removes the run loop source, destroys the port, releases
 * both iterators and removes the observer.
 */
using Foundation;

namespace ScreenInStyle.Device.Platform
{
    /// <summary>
    /// The vendor ID that the IOKit matching dictionary filters on.
    /// </summary>
    public record WatchDeviceInfo(int VenderId);

    /// <summary>
    /// mac側との連携情報
    /// </summary>
    class DeviceChangeDetector : IDeviceChangeDetector
    {
        public event EventHandler<DeviceChangedEventArgs>? DeviceChanged;
        public event EventHandler<ScreenChangedEventArgs>? ScreenChanged;

        public DeviceChangeDetector(WatchDeviceInfo watch_device)
        {
            watch_device_ = watch_device;
        }

        public void Initialize()
        {
            // The lock serialises Initialize against Terminate, and the flag makes repeated calls
            // return early.
            lock (initialize_locker)
            {
                if (initialized)
                {
                    return;
                }

                // The flag is set before the native setup runs, so if that setup throws, the error
                // is only logged and later Initialize calls still return early.
                initialized = true;

                try
                {
                    // 通知用RunLoopを登録
                    associated_run_loop_ = Common.Mac.CFRunLoop.Current;

                    // 通知作成
                    notify_port_ = NativeMethods.IONotificationPortCreate(0);

                    // 通知用Queueを作成
                    var queue = new CoreFoundation.DispatchQueue("com.evsator.screeninstyle.queue.io");

                    // Port notifications are delivered on this queue.
                    NativeMethods.IONotificationPortSetDispatchQueue(notify_port_, queue.Handle);

                    // 作成した通知IDを紐付け
                    notification_source_ = NativeMethods.IONotificationPortGetRunLoopSource(notify_port_);
                    // The port's run loop source is added to the run loop that was current when
                    // Initialize ran, in default mode.
                    associated_run_loop_.AddSource(notification_source_, Common.Mac.CFRunLoopRunMode.DefaultMode);

                    // IO registration needs notify_port_, so it must come after the port is
                    // created.
                    RegisterIONotifications();
                    RegisterScreenChangeObserver();

                    logger_.Info("Device watcher is initialized.");
                }
                catch (Exception ex)
                {
                    logger_.Error(ex, "Failed to initialize device monitor.");
                }
            }
        }

        public void Terminate()
        {
            lock (initialize_locker)
            {
                if (!initialized)
                {
                    return;
                }

                initialized = false;

                try
                {
                    // The run loop is null only if Initialize never reached the point where it
                    // reads the current run loop.
                    associated_run_loop_?.RemoveSource(notification_source_, Common.Mac.CFRunLoopRunMode.DefaultMode);
                    NativeMethods.IONotificationPortDestroy(notify_port_);

                    // If releasing an iterator throws, the catch below logs it and the screen
                    // observer is not removed during this call.
                    UnregisterIONotifications();
                    UnregisterScreenChangeObserver();

                    logger_.Info("Device watcher is terminated.");
                }
                catch (Exception ex)
                {
                    logger_.Error(ex, "Failed to terminate device monitor.");
                }
            }
        }

        /// <summary>
        /// Builds a matching dictionary for IOUSBDevice services whose idVendor equals the watched
        /// ID and whose idProduct is the wildcard string, then registers added and removed
        /// notifications with it.
        /// </summary>
        void RegisterIONotifications()
        {
            var venderId = watch_device_.VenderId;

            var match = NativeMethods.IOServiceMatching(NativeMethods.kIOUSBDeviceClassName);
            // The CFNumber is released after being stored because the dictionary keeps its own
            // reference.
            var num = NativeMethods.CFNumberCreate(IntPtr.Zero, NativeMethods.CFNumberType.CFNumberSInt32Type, ref venderId);
            NativeMethods.CFDictionarySetValue(match, NativeMethods.kUSBVendorID, num);
            Common.Mac.CF.CFRelease(num);

            NativeMethods.CFDictionarySetValue(match, NativeMethods.kUSBProductID, NativeMethods.CFConstantStringAsterisk);

            // IOServiceAddMatchingNotification consumes a reference to its matching dictionary, so
            // the terminated registration gets its own copy.
            var matchRemoved = NativeMethods.CFDictionaryCreateMutableCopy(IntPtr.Zero, 0, match);

            // The delegates are kept in fields so the garbage collector cannot reclaim them while
            // native code still holds their function pointers.
            device_added_callback_ = OnDeviceAdded;
            device_removed_callback_ = OnDeviceRemoved;
            RegisterNotification(NativeMethods.kIOFirstMatchNotification, match, device_added_callback_, ref iterator_added_);
            RegisterNotification(NativeMethods.kIOTerminatedNotification, matchRemoved, device_removed_callback_, ref iterator_removed_);
        }

        void UnregisterIONotifications()
        {
            UnregisterNotification(iterator_added_);
            UnregisterNotification(iterator_removed_);
        }

        /// <summary>
        /// Registers one notification type and throws if IOKit reports failure, which Initialize
        /// catches and logs.
        /// </summary>
        void RegisterNotification(string notify_type, IntPtr matching, NativeMethods.IOServiceMatchingCallback callback, ref uint iterator)
        {
            if (NativeMethods.IOServiceAddMatchingNotification(notify_port_, notify_type, matching, callback, IntPtr.Zero, ref iterator) != NativeMethods.IOReturn.Success)
            {
                throw new Exception("Failed to register IO notification.");
            }

            // Draining the iterator arms the notification, and it uses up devices that are already
            // present without raising any event.
            ConsumeDeviceIterator(ref iterator);
        }

        void UnregisterNotification(uint iterator)
        {
            // Releasing the iterator cancels that notification, and any failure is thrown so that
            // Terminate logs it.
            if (NativeMethods.IOObjectRelease(iterator) != NativeMethods.IOReturn.Success)
            {
                throw new Exception("Failed to unregister IO notification.");
            }
        }

        void RegisterScreenChangeObserver()
        {
            // The returned token is the only handle for removing this observer later.
            screen_change_handle = NSNotificationCenter.DefaultCenter.AddObserver(NativeMethods.NSApplicationDidChangeScreenParameters, OnScreenChanged);
        }

        void UnregisterScreenChangeObserver()
        {
            // The token is null when Initialize failed before the observer was registered.
            if (screen_change_handle != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(screen_change_handle);
            }
        }
        
        void OnDeviceAdded(IntPtr context, uint iterator)
        {
            // Context is unused here; registration passes IntPtr.Zero.
            NotifyDeviceEvent(EventType.Added, iterator);
        }

        void OnDeviceRemoved(IntPtr context, uint iterator)
        {
            NotifyDeviceEvent(EventType.Removed, iterator);
        }

        void NotifyDeviceEvent(EventType type, uint iterator)
        {
            // One event is raised per callback whatever the count, so two devices arriving in one
            // batch give a single Added event. Draining also re-arms the notification.
            if (ConsumeDeviceIterator(ref iterator) != 0)
            {
                DeviceChanged?.Invoke(this, new DeviceChangedEventArgs(type));
            }
        }

        /// <summary>
        /// The notification's contents are ignored; subscribers only learn that something changed.
        /// </summary>
        void OnScreenChanged(NSNotification notification)
        {
            ScreenChanged?.Invoke(this, new ScreenChangedEventArgs());
        }

        /// <summary>
        /// Releases each object the iterator returns and counts them; IOIteratorNext returns 0 when
        /// nothing is left. Three pending objects give a return value of 3 and an empty iterator.
        /// </summary>
        int ConsumeDeviceIterator(ref uint iterator)
        {
            var consumed = 0;
            var obj = NativeMethods.IOIteratorNext(iterator);

            while (obj != 0)
            {
                NativeMethods.IOObjectRelease(obj);
                obj = NativeMethods.IOIteratorNext(iterator);
                ++consumed;
            }

            return consumed;
        }

        static readonly NLog.ILogger logger_ = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Guards the initialized flag and the native handles below.
        /// </summary>
        readonly object initialize_locker = new object();

        readonly WatchDeviceInfo watch_device_;
        bool initialized = false;
        /// <summary>
        /// Zero until Initialize creates the port.
        /// </summary>
        IntPtr notify_port_ = 0;
        IntPtr notification_source_ = 0;
        Common.Mac.CFRunLoop? associated_run_loop_;
        /// <summary>
        /// Both iterators stay 0 until their registration succeeds.
        /// </summary>
        uint iterator_added_ = 0;
        uint iterator_removed_ = 0;
        NativeMethods.IOServiceMatchingCallback? device_added_callback_;
        NativeMethods.IOServiceMatchingCallback? device_removed_callback_;
        NSObject? screen_change_handle;

        /// <summary>
        /// P/Invoke declarations for the CoreFoundation and IOKit calls used above.
        /// </summary>
        static class NativeMethods
        {
            public enum CFNumberType : long
            {
                CFNumberSInt32Type = 3,
            }

            public enum IOReturn : int
            {
                Success = 0,
                ExclusiveAccess = -536870203, // 0xE00002C5,
                NotSupported = -536870201, // 0xE00002C7,
                Offline = -536870185, // 0xE00002D7,
                NotPermitted = -536870174, // 0xE00002E2,
            }

            /// <summary>
            /// Must match the native callback signature, which receives the caller's context
            /// pointer and the notification iterator.
            /// </summary>
            public delegate void IOServiceMatchingCallback(IntPtr context, uint iterator);

            /// <summary>
            /// Constant CFString keys and values for the USB matching dictionary.
            /// </summary>
            public static readonly IntPtr kUSBVendorID = Common.Mac.CF.MakeConstantCFString("idVendor");
            public static readonly IntPtr kUSBProductID = Common.Mac.CF.MakeConstantCFString("idProduct");
            public static readonly IntPtr CFConstantStringAsterisk = Common.Mac.CF.MakeConstantCFString("*");

            /// <summary>
            /// Notification type names passed to IOServiceAddMatchingNotification, plus the IOKit
            /// class name used for matching.
            /// </summary>
            public static readonly string kIOFirstMatchNotification = "IOServiceFirstMatch";
            public static readonly string kIOTerminatedNotification = "IOServiceTerminate";
            public static readonly string kIOUSBDeviceClassName = "IOUSBDevice";
            /// <summary>
            /// Name of the AppKit notification that is posted when the screen configuration
            /// changes.
            /// </summary>
            public static readonly NSString NSApplicationDidChangeScreenParameters = new NSString("NSApplicationDidChangeScreenParametersNotification");

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern IntPtr CFDictionaryCreateMutableCopy(IntPtr allocator, long capacity, IntPtr dict);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern void CFDictionarySetValue(IntPtr dict, IntPtr key, IntPtr value);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern IntPtr CFNumberCreate(IntPtr allocator, CFNumberType type, ref int value);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
            public static extern IntPtr IONotificationPortCreate(int master_port);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
            public static extern IntPtr IONotificationPortDestroy(IntPtr notification_port_ref);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
            public static extern IntPtr IONotificationPortGetRunLoopSource(IntPtr notify_port);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
            public static extern IOReturn IOServiceAddMatchingNotification(IntPtr notify_port, string notify_type, IntPtr matching, IOServiceMatchingCallback callback, IntPtr context, ref uint iterator);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
            public static extern IntPtr IOServiceMatching(string name);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
            public static extern uint IOIteratorNext(uint iterator);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
            public static extern IOReturn IOObjectRelease(uint obj);

            [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
            public static extern void IONotificationPortSetDispatchQueue(IntPtr notify_port, IntPtr dispatch_queue);
        }
    }
}
