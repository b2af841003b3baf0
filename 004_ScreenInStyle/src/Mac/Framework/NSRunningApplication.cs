/*
 * Wraps one native running-application object and reads its process ID, bundle identifier,
 * localized name and activation policy by sending the matching selector each time a property is
 * read, so no value is cached and each read reflects the current native state.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace ScreenInStyle.Mac.Framework
{
    internal class NSRunningApplication
    {
        /// <summary>
        /// NSObject
        /// </summary>
        public NSObject Self { get; }

        /// <summary>
        /// Handle
        /// </summary>
        public nint Handle => Self.Handle;

        public int ProcessIdentifier => ObjCHelper.Int32_Send(Self, "processIdentifier");
        public string? BundleIdentifier
        {
            get
            {
                // A nil reply becomes a zero handle, which GetNSObject turns into null, so this
                // and LocalizedName return null instead of throwing.
                return ObjCRuntime.Runtime.GetNSObject(ObjCHelper.IntPtr_Send(Self, "bundleIdentifier"))?.ToString();
            }
        }
        public string? LocalizedName
        {
            get
            {
                return ObjCRuntime.Runtime.GetNSObject(ObjCHelper.IntPtr_Send(Self, "localizedName"))?.ToString();
            }
        }

        public NSApplicationActivationPolicy ActivationPolicy
        {
            get
            {
                return  (NSApplicationActivationPolicy)ObjCHelper.Int64_Send(Self, "activationPolicy");
            }
        }

        public NSRunningApplication(NSObject instance)
        {
            Self = instance;
        }
    }
}
