using Foundation;
using ScreenInStyle.Common;

namespace ScreenInStyle.Mac.Framework
{
    /// <summary>
    /// Notifications of the shared workspace's notification center. The native observer is added
    /// when the first handler attaches and removed with the last one.
    /// </summary>
    internal class SharedWorkspaceNotificationRegistry
    {
        public static SharedWorkspaceNotificationRegistry Instance { get; } = new();

        /// <summary>
        /// An application became active; the argument is its process id.
        /// </summary>
        public event EventHandler<int>? ApplicationActivated
        {
            add
            {
                lock (locker_)
                {
                    if (!ApplicationActivated_.HasReceiver())
                    {
                        var center = ObjCRuntime.Runtime.GetNSObject<NSNotificationCenter>(NSWorkspace.Global?.NotificationCenter?.Handle ?? IntPtr.Zero);
                        activated_observer_ = center?.AddObserver(new NSString("NSWorkspaceDidActivateApplicationNotification"), OnApplicationActivated);
                        activated_center_ = center;
                    }
                    ApplicationActivated_ += value;
                }
            }
            remove
            {
                lock (locker_)
                {
                    ApplicationActivated_ -= value;
                    if (!ApplicationActivated_.HasReceiver() && activated_observer_ != null)
                    {
                        activated_center_?.RemoveObserver(activated_observer_);
                        activated_observer_ = null;
                        activated_center_ = null;
                    }
                }
            }
        }

        private void OnApplicationActivated(NSNotification notification)
        {
            // userInfo[NSWorkspaceApplicationKey] is the activated NSRunningApplication.
            var user_info = ObjCHelper.IntPtr_Send(notification.Handle, "userInfo");
            var key = new NSString("NSWorkspaceApplicationKey");
            var app = ObjCHelper.IntPtr_Send(user_info, "objectForKey:", key.Handle);
            var pid = app == IntPtr.Zero ? 0 : ObjCHelper.Int32_Send(app, "processIdentifier");
            ApplicationActivated_?.Invoke(this, pid);
        }

        private event EventHandler<int>? ApplicationActivated_;
        private NSObject? activated_observer_;
        private NSNotificationCenter? activated_center_;
        private readonly object locker_ = new();
    }
}
