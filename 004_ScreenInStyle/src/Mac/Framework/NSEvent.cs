using Foundation;
using ObjCRuntime;

namespace ScreenInStyle.Mac.Framework
{
    /// <summary>
    /// Wraps a native NSEvent, read by direct message sends.
    /// </summary>
    internal class NSEvent
    {
        public nint Handle { get; }

        public NSEventType Type => (NSEventType)ObjCHelper.NUInt_Send(Handle, "type");

        public NSEventSubType SubType => (NSEventSubType)ObjCHelper.Int16_Send(Handle, "subtype");

        public long Data1 => ObjCHelper.Int64_Send(Handle, "data1");

        public nuint ModifierFlags => ObjCHelper.NUInt_Send(Handle, "modifierFlags");

        /// <summary>
        /// The NSEvent of a CGEventRef ([NSEvent eventWithCGEvent:]).
        /// </summary>
        public static NSEvent EventWithCGEvent(nint cg_event)
        {
            var objc_class = ObjCRuntime.Class.GetHandle("NSEvent");
            return new NSEvent(ObjCHelper.IntPtr_Send(objc_class, "eventWithCGEvent:", cg_event));
        }

        /// <summary>
        /// The NSEvent class itself, for its class properties.
        /// </summary>
        public static NSEvent Global { get; } = new NSEvent(ObjCRuntime.Class.GetHandle("NSEvent"));

        /// <summary>
        /// The mouse pointer ([NSEvent mouseLocation], bottom-left origin) in screen coordinates with a top-left
        /// origin on the primary screen, as MonitorManagement.Screen bounds are.
        /// </summary>
        public System.Drawing.Point MouseLocation
        {
            get
            {
                var location = ObjCHelper.CGPoint_Send(Handle, "mouseLocation");
                var primary_height = MonitorManagement.Screen.AllScreens.FirstOrDefault(x => x.IsPrimary)?.Bounds.Height ?? 0;
                return new System.Drawing.Point((int)location.X, primary_height - (int)location.Y);
            }
        }

        NSEvent(nint handle)
        {
            Handle = handle;
        }
    }
}
