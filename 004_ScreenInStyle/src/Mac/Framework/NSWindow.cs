using AppKit;
using CoreGraphics;
using Foundation;
using Microsoft.Maui.Graphics;
using ObjCRuntime;
using System.Threading.Tasks;

namespace ScreenInStyle.Mac.Framework
{
    /// <summary>
    /// Wraps a native NSWindow reached from a Mac Catalyst UIWindow and drives it by sending
    /// Objective-C messages directly. Instances are built only through CreateHolderWaitReady.
    /// </summary>
    internal class NSWindow
    {
        /// <summary>
        /// NSObject
        /// </summary>
        public NSObject Self { get; }

        /// <summary>
        /// Handle
        /// </summary>
        public nint Handle => Self.Handle;

        /// <summary>
        /// The UIKit window this native window hosts, kept next to the native object it was
        /// resolved from.
        /// </summary>
        public UIKit.UIWindow UIWindow { get; }

        /// <summary>
        /// Window Number
        /// </summary>
        public long WindowNumber => ObjCHelper.Int64_Send(Self, "windowNumber");

        /// <summary>
        /// The window's frame rectangle, which defines its position and size in screen coordinates.
        /// </summary>
        public CoreGraphics.CGRect Frame
        {
            get
            {
                // The native frame has its origin at the bottom-left of the primary screen, with Y
                // growing upward.
                var rect = ObjCHelper.CGRect_Send(Self, "frame");

                // Convert to WinForm coordinate system. (NSWindow use Bottom-Left as (0, 0) position.)
                CGRect? screen_rect = NSScreen.PrimaryScreen?.Frame;
                // Without a primary screen there is nothing to flip against, so the native
                // bottom-left rectangle is returned unchanged.
                if(screen_rect == null)
                {
                    return rect;
                }

                // Flips to a top-left origin. Example: screen height 1080, window height 600 at
                // native Y 100 gives 1080 - (600 + 100) = 380.
                rect.Y = screen_rect.Value.Height - (rect.Height + rect.Y);

                return rect;
            }
            set
            {
                // Convert from WinForm coordinate system. (NSWindow use Bottom-Left as (0, 0) position.)
                CGRect? screen_rect = NSScreen.PrimaryScreen?.Frame;
                // Without a primary screen the setter does nothing, so the assignment is dropped
                // silently.
                if (screen_rect == null)
                {
                    return;
                }

                CGRect new_rect = value;
                // Same flip as the getter in reverse, measured against the primary screen height
                // even when the window sits on another display.
                new_rect.Y = screen_rect.Value.Height - (value.Height + value.Y);
                // The second argument asks the window to redisplay right after the frame changes.
                ObjCHelper.Void_Send(Self, "setFrame:display:", new_rect, true);
            }
        }

        /// <summary>
        /// The window's visibility in true/false state
        /// </summary>
        public bool WindowVisibility
        {
            set
            {
                ObjCHelper.Void_Send(Self, "setIsVisible:", value);
            }
        }

        /// <summary>
        /// The window’s ability to respond to events.
        /// </summary>
        public NSWindowStyleMask StyleMask
        {
            // The style mask is read as a native integer and cast, and written back as a ulong.
            get => (NSWindowStyleMask)ObjCHelper.IntPtr_Send(Self, "styleMask");
            set => ObjCHelper.Void_Send(Self, "setStyleMask:", (ulong)value);
        }
        /// <summary>
        /// A Boolean value that indicates whether the window passes mouse events to the underlying windows.
        /// </summary>
        public bool IgnoresMouseEvents
        {
            // Describes if Cursol events for the window positions of the lower window are enabled
            set => ObjCHelper.Void_Send(Self, "setIgnoresMouseEvents:", value);
        }

        /// <summary>
        /// Window level. (It Describes the stacking order of the window and the size of the outline area)
        /// </summary>
        public NSWindowLevel WindowLevel
        {
            // Passed as ulong through the same 64-bit argument slot, so negative levels keep their
            // bit pattern after the signed-to-unsigned cast.
            set => ObjCHelper.Void_Send(Self, "setLevel:", (ulong)(long)value); // NSWindowLevel is NativeEnum Int64
        }
        /// <summary>
        /// The window’s collection behavior details (QuickLook support, Spaces binding, window states on exposé, window cycling, etc.)
        /// </summary>
        public CollectionBehavior CollectionBehavior
        {
            get => (CollectionBehavior)ObjCHelper.IntPtr_Send(Self, "collectionBehavior");
            set => ObjCHelper.Void_Send(Self, "setCollectionBehavior:", (ulong)value);
        }
        /// <summary>
        /// Allows the use of an alpha channel to mix the window contents with the background.
        /// </summary>
        public bool Opaque
        {
            set => ObjCHelper.Void_Send(Self, "setOpaque:", value);
        }
        /// <summary>
        /// Indicates the presence or absence of shadow on the window. Setting is effective for all Spaces that contain the window.
        /// </summary>
        public bool HasShadow
        {
            set => ObjCHelper.Void_Send(Self, "setHasShadow:", value);
        }
        /// <summary>
        /// Whether or not a resizable window.
        /// </summary>
        public bool Resizable
        {
            set
            {
                // Reads the current mask first, so toggling Resizable keeps every other style bit.
                NSWindowStyleMask style = StyleMask;
                if (value)
                {
                    style |= NSWindowStyleMask.Resizable; // Include NSWindowStyleMask.Resize.
                }
                else
                {
                    style = style & ~NSWindowStyleMask.Resizable; // Exclude NSWindowStyleMask.Resize.
                }
                StyleMask = style;
            }
        }

        /// <summary>
        /// Whether or not a movable window.
        /// </summary>
        public bool Movable
        {
            set => ObjCHelper.Void_Send(Self, "setMovable:", value);
        }

        /// <summary>
        /// Whether or not a Restorable window.
        /// </summary>
        public bool Restorable
        {
            set => ObjCHelper.Void_Send(Self, "setRestorable:", value);
        }

        public NSColor BackgroundColor
        {
            // Sends only the native handle, so the managed color must stay alive until the call
            // returns.
            set => ObjCHelper.Void_Send(Self, "setBackgroundColor:", value.Handle);
        }
        /// <summary>
        /// Move the window to the center of the screen.
        /// </summary>
        public void Center()
        {
            ObjCHelper.Void_Send(Self, "center");
        }

        /// <summary>
        /// Place the window according to the specified conditions.
        /// </summary>
        /// <param name="order_to"></param>
        /// <param name="order_win"></param>
        public void OrderWindow(NSWindowOrderingMode order_to, long order_win)
        {
            // The ordering mode is sent as its 64-bit value. order_win is the window number to
            // order against.
            ObjCHelper.Void_Send(Self, "orderWindow:relativeTo:", (long)order_to, order_win);
        }
        /// <summary>
        /// Set the window background to Transparent.
        /// </summary>
        public void SetBackgroundColorToTransparent()
        {
            var c = NSColor.ClearColor;
            // Leaves the background unchanged when no clear color is available.
            if (c == null) return;
            BackgroundColor = c;
        }

        public void SetTrafficLightButtonEnabled(NSWindowButton button, bool enabled)
        {
            // The enum is sent as an unsigned native integer, matching the selector's integer
            // argument.
            var b = ObjCHelper.IntPtr_Send(Self, "standardWindowButton:", (nuint)(ulong)button);
            // A window without this standard button returns a null handle, so there is nothing to
            // enable.
            if(b == nint.Zero)
            {
                return;
            }
            ObjCHelper.Void_Send(b, "setEnabled:", enabled);
        }

        public void SetTrafficLightPosition(Microsoft.Maui.Graphics.Point traffic_light_position)
        {
            // Order matters: index 0 is the close button and index 1 the miniaturize button, which
            // set the spacing and placement used below.
            var buttons = new NSWindowButton[] {
                NSWindowButton.CloseButton,
                NSWindowButton.MiniaturizeButton,
                NSWindowButton.ZoomButton
            }.Select(x => ObjCHelper.IntPtr_Send(Self, "standardWindowButton:", (nuint)(ulong)x)).ToList();

            // Goes up two levels from the close button to reach the title-bar container that holds
            // all three buttons.
            var title_bar_container_view = ObjCHelper.IntPtr_Send(ObjCHelper.IntPtr_Send(buttons.First(), "superview"), "superview");
            ObjCHelper.Void_Send(title_bar_container_view, "setHidden:", false);

            var close_rect = ObjCHelper.CGRect_Send(buttons.First(), "frame");
            // The title bar is made tall enough for the button plus the requested Y offset.
            // Example: button height 14 and Y 10 give 24.
            double title_bar_height = close_rect.Height + traffic_light_position.Y;

            var title_bar_frame = ObjCHelper.CGRect_Send(title_bar_container_view, "frame");
            title_bar_frame.Height = (nfloat)title_bar_height;
            // The container's Y is set to the window height minus the bar height, counted from the
            // bottom. Example: window height 600 and bar height 24 give Y 576.
            title_bar_frame.Y = (nfloat)(Frame.Height - title_bar_height);

            ObjCHelper.Void_Send(title_bar_container_view, "setFrame:", title_bar_frame);

            var miniaturize_rect = ObjCHelper.CGRect_Send(buttons[1], "frame");
            // The native gap between close and miniaturize is reused, so all three buttons keep
            // equal spacing from the new X.
            var space = miniaturize_rect.X - close_rect.X;

            for (int i = 0; i < buttons.Count; i++)
            {
                var rect = ObjCHelper.CGRect_Send(buttons[i], "frame");
                rect.X = (nfloat)(traffic_light_position.X + (i * space));
                // Centers each button vertically in the new bar. Example: bar 24 and button 14
                // give Y 5.
                rect.Y = (nfloat)((title_bar_height - rect.Height) / 2);
                ObjCHelper.Void_Send(buttons[i], "setFrameOrigin:", rect.Location);
            }
        }

        /// <summary>
        /// Builds a left-mouse-down event at the current pointer and hands it to the window. The
        /// window then follows the mouse as if its title bar had been dragged.
        /// </summary>
        public void DragWindow()
        {
            {
                // This is a sample when you move the window by self, control.
                var ev = ObjCRuntime.Runtime.GetNSObject(ObjCRuntime.Class.GetHandle("NSEvent"));
                if (ev == null)
                {
                    return;
                }
                // mouseLocation is in screen coordinates with a bottom-left origin, and it is
                // passed through without flipping.
                var p = ObjCHelper.CGPoint_Send(ev, "mouseLocation");
                // Window number 0 and a null context leave the event unbound to any window. The
                // click count is 1 and pressure is 1.
                var mouse_down_ev = ObjCHelper.IntPtr_Send(ev.Handle, "mouseEventWithType:location:modifierFlags:timestamp:windowNumber:context:eventNumber:clickCount:pressure:",
                    1UL /* NSEventTypeLeftMouseDown */,
                    p,
                    0UL,
                    0d,
                    0L,
                    nint.Zero,
                    0L,
                    1L,
                    1f
                    );
                ObjCHelper.Void_Send(Self, "performWindowDragWithEvent:", mouse_down_ev);
            }
        }
        public void MakeKeyAndOrderFront()
        {
            // The sender argument is the window's own handle.
            ObjCHelper.Void_Send(Self, "makeKeyAndOrderFront:", Self.Handle);
        }

        NSWindow(UIKit.UIWindow ui_window, NSObject ns_window)
        {
            UIWindow = ui_window;
            Self = ns_window;
        }

        /// <summary>
        /// Polls every 50 ms until the MAUI handler has made a UIWindow and the native host window
        /// can be resolved from it. It never times out, so it waits forever if that never happens.
        /// </summary>
        public static async Task<NSWindow> CreateHolderWaitReady(Microsoft.Maui.Controls.Window window)
        {
            UIKit.UIWindow? ui_window = null;
            NSObject? ns_window = null;
            while (true)
            {
                if (ui_window == null)
                {
                    // The UIWindow is cached once found, and later passes retry only the native
                    // lookup.
                    ui_window = window.Handler?.PlatformView as UIKit.UIWindow;
                }
                if (ui_window != null)
                {
                    ns_window = GetNSWindowFromUIWindow(ui_window);
                    if (ns_window != null)
                    {
                        break;
                    }
                }

                /// Make sure the window is ready.
                await Task.Delay(50);
            }
            return new NSWindow(ui_window, ns_window);
        }

        /// <summary>
        /// Resolves the hosting native window through a private app-delegate selector. Returns null
        /// whenever any step is unavailable, so the caller can retry.
        /// </summary>
        static NSObject? GetNSWindowFromUIWindow(UIKit.UIWindow ui_window)
        {
            if (ui_window == null)
            {
                throw new ArgumentNullException(nameof(ui_window));
            }

            var app = NSApplication.SharedApplication?.Delegate;
            if (app == null)
            {
                return null;
            }
            var sel = new Selector("_hostWindowForUIWindow:");
            // The selector is checked before it is called, since sending an unimplemented one
            // would throw.
            if (!app.RespondsToSelector(sel))
            {
                return null;
            }
            var ns_window = app.PerformSelector(sel, ui_window.Self);
            if (ns_window == null)
            {
                return null;
            }

            // If the host object answers attachedWindow, that window is used in place of the host
            // object.
            sel = new Selector("attachedWindow");
            if (ns_window.RespondsToSelector(sel))
            {
                ns_window = ns_window.PerformSelector(sel);
            }

            return ns_window;
        }
    }
}
