using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace ScreenInStyle.Mac.Framework
{
    /// <summary>
    /// Wraps a native NSScreen, reached by messaging the class object.
    /// </summary>
    internal class NSScreen
    {
        /// <summary>
        /// NSObject
        /// </summary>
        public NSObject Self { get; }

        public nint Handle => Self.Handle;

        /// <summary>
        /// The screen's frame, bottom-left origin.
        /// </summary>
        public CGRect Frame => ObjCHelper.CGRect_Send(Self, "frame");

        /// <summary>
        /// The frame without the menu bar and the Dock.
        /// </summary>
        public CGRect VisibleFrame => ObjCHelper.CGRect_Send(Self, "visibleFrame");

        /// <summary>
        /// The display ID (CGDirectDisplayID) of this screen.
        /// </summary>
        public uint DisplayId
        {
            get
            {
                var description = ObjCHelper.IntPtr_Send(Self, "deviceDescription");
                var key = new NSString("NSScreenNumber");
                var number = ObjCHelper.IntPtr_Send(description, "objectForKey:", key.Handle);
                return number == IntPtr.Zero ? 0 : ObjCHelper.UInt32_Send(number, "unsignedIntValue");
            }
        }

        /// <summary>
        /// All screens; the first one holds the menu bar.
        /// </summary>
        public static IEnumerable<NSScreen> Screens
        {
            get
            {
                // Without the class (no AppKit) there are no screens.
                var objc_class = ObjCRuntime.Runtime.GetNSObject(ObjCRuntime.Class.GetHandle("NSScreen"));
                if (objc_class == null)
                {
                    return Enumerable.Empty<NSScreen>();
                }
                return ObjCRuntime.Runtime.GetNSObject<NSArray>(ObjCHelper.IntPtr_Send(objc_class, "screens"))?.Select(x => new NSScreen(x)).ToList() ?? Enumerable.Empty<NSScreen>();
            }
        }

        /// <summary>
        /// The screen with the menu bar, whose frame origin is (0, 0).
        /// </summary>
        public static NSScreen? PrimaryScreen => Screens.FirstOrDefault();

        /// <summary>
        /// The screen of the given display ID, or null.
        /// </summary>
        public static NSScreen? FindByDisplayId(uint display_id) => Screens.FirstOrDefault(x => x.DisplayId == display_id);

        NSScreen(NSObject instance)
        {
            Self = instance;
        }
    }
}
