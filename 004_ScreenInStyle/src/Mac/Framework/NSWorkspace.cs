/*
 * Wraps the native shared workspace, reached by sending sharedWorkspace to the class object, and
 * exposes its notification center, its running and frontmost applications, application lookup by
 * bundle identifier and file icons. Each member sends its selector when it is read and wraps
 * returned objects in NSRunningApplication, NSUrl or NSImage. A nil reply becomes null or an empty
 * sequence, not an exception.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace ScreenInStyle.Mac.Framework
{
    internal class NSWorkspace
    {
        /// <summary>
        /// NSObject
        /// </summary>
        public NSObject Self { get; }

        public nint Handle => Self.Handle;

        /// <summary>
        /// A custom notification center to use in place of the default notification center.
        /// </summary>
        public NSObject? NotificationCenter => ObjCRuntime.Runtime.GetNSObject(ObjCHelper.IntPtr_Send(Self, "notificationCenter"));

        /// <summary>
        /// The shared workspace instance for the application.
        /// </summary>
        public static NSWorkspace? Global
        {
            get
            {
                // GetNSObject on the class handle yields the class object itself, which is the
                // receiver for the class message sharedWorkspace.
                var objc_Class = ObjCRuntime.Runtime.GetNSObject(ObjCRuntime.Class.GetHandle("NSWorkspace"));
                if (objc_Class == null)
                {
                    return null;
                }

                var shared_Workspace = ObjCRuntime.Runtime.GetNSObject(ObjCHelper.IntPtr_Send(objc_Class, "sharedWorkspace"));
                if (shared_Workspace == null)
                {
                    return null;
                }

                // Each read of Global builds a new wrapper, but every wrapper points at the same
                // native shared instance.
                return new NSWorkspace(shared_Workspace);
            }
        }

        /// <summary>
        /// Retrieve running applications list.
        /// </summary>
        public IEnumerable<NSRunningApplication> RunningApplications
        {
            // ToList copies the native array into a snapshot at read time, so applications
            // launched or quit later are not reflected, and a nil array gives an empty sequence.
            get => ObjCRuntime.Runtime.GetNSObject<NSArray>(ObjCHelper.IntPtr_Send(Self, "runningApplications"))?.Select(x => new NSRunningApplication(x)).ToList() ?? Enumerable.Empty<NSRunningApplication>();
        }

        /// <summary>
        /// Retrieve Frontmost application.
        /// </summary>
        public NSRunningApplication? FrontmostApplication
        {
            get
            {
                var frontmost_app = ObjCRuntime.Runtime.GetNSObject(ObjCHelper.IntPtr_Send(Self, "frontmostApplication"));
                if (frontmost_app == null)
                {
                    return null;
                }
                return new NSRunningApplication(frontmost_app);
            }
        }

        /// <summary>
        /// Path Of App Bundle corresponding to Bundle Identifier
        /// </summary>
        public string? URLForApplicationWithBundleIdentifier(string bundle_identifier)
        {
            var bundle_identifier_nsstr = new NSString(bundle_identifier);
            // A nil URL, returned when no installed application has that identifier, comes back
            // here as null.
            var url = ObjCRuntime.Runtime.GetNSObject<NSUrl>(ObjCHelper.IntPtr_Send(Self, "URLForApplicationWithBundleIdentifier:", bundle_identifier_nsstr.Handle));
            if(url == null)
            {
                return null;
            }
            // Path gives the file-system path of the application bundle URL.
            return url.Path;
        }

        /// <summary>
        /// Icon of the file at the specified path.
        /// </summary>
        public AppKit.NSImage? IconForFile(string full_path)
        {
            var string_nsstr = new NSString(full_path);
            return ObjCRuntime.Runtime.GetNSObject<AppKit.NSImage>(ObjCHelper.IntPtr_Send(Self, "iconForFile:", string_nsstr.Handle));
        }

        NSWorkspace(NSObject instance)
        {
            Self = instance;
        }
    }
}
