using Foundation;

namespace ScreenInStyle.Mac.Framework
{
    /// <summary>
    /// Wraps the shared native application (NSApp), reached by messaging the class object. Obtain it
    /// through SharedApplication.
    /// </summary>
    internal class NSApplication
    {
        /// <summary>
        /// NSObject
        /// </summary>
        public NSObject Self { get; }

        public nint Handle => Self.Handle;

        /// <summary>
        /// The shared application instance, or null when the native class is not available.
        /// </summary>
        public static NSApplication? SharedApplication
        {
            get
            {
                var objc_Class = ObjCRuntime.Runtime.GetNSObject(ObjCRuntime.Class.GetHandle("NSApplication"));
                if (objc_Class == null)
                {
                    return null;
                }

                var shared_application = ObjCRuntime.Runtime.GetNSObject(ObjCHelper.IntPtr_Send(objc_Class, "sharedApplication"));
                if (shared_application == null)
                {
                    return null;
                }

                return new NSApplication(shared_application);
            }
        }

        /// <summary>
        /// The application's delegate.
        /// </summary>
        public NSObject? Delegate => ObjCRuntime.Runtime.GetNSObject(ObjCHelper.IntPtr_Send(Self, "delegate"));

        /// <summary>
        /// Makes this the active application; with true, even while another application is active.
        /// </summary>
        public void ActivateIgnoringOtherApps(bool flag)
        {
            ObjCHelper.Void_Send(Self, "activateIgnoringOtherApps:", flag);
        }

        NSApplication(NSObject ns_application)
        {
            Self = ns_application;
        }
    }
}
