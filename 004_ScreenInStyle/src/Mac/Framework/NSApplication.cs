using Foundation;
using ObjCRuntime;

namespace ScreenInStyle.Mac.Framework
{
    /// <summary>
    /// Wraps the shared native application, reached by messaging the class object.
    /// </summary>
    internal class NSApplication
    {
        public NSObject Self { get; }

        /// <summary>
        /// The application delegate.
        /// </summary>
        public NSObject? Delegate => ObjCRuntime.Runtime.GetNSObject(ObjCHelper.IntPtr_Send(Self, "delegate"));

        /// <summary>
        /// The shared application, or null when there is none.
        /// </summary>
        public static NSApplication? SharedApplication
        {
            get
            {
                var objc_class = ObjCRuntime.Runtime.GetNSObject(ObjCRuntime.Class.GetHandle("NSApplication"));
                if (objc_class == null)
                {
                    return null;
                }
                var shared_application = ObjCRuntime.Runtime.GetNSObject(ObjCHelper.IntPtr_Send(objc_class, "sharedApplication"));
                return shared_application == null ? null : new NSApplication(shared_application);
            }
        }

        public void ActivateIgnoringOtherApps(bool flag) => ObjCHelper.Void_Send(Self, "activateIgnoringOtherApps:", flag);

        NSApplication(NSObject instance)
        {
            Self = instance;
        }
    }
}
