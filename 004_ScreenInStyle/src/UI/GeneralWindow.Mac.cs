/*
 * Maps GeneralWindow's properties onto an NSWindow wrapper that is created once the handler
 * attaches. Until NativeWindow exists, each platform setter either returns early or stores its
 * value in a desired_ field. PlatformOnHandlerChanged then replays the backing properties and
 * stored values onto the native window in a fixed order and raises PlatformInstanceReady. After
 * that, setters write straight to the native window.
 */
using ScreenInStyle.Mac.Framework;

namespace ScreenInStyle.UI;

partial class GeneralWindow
{
    /// <summary>
    /// Null until the main-thread setup has created the holder. Platform methods check it before
    /// touching the native window.
    /// </summary>
    internal NSWindow? NativeWindow { get; private set; }
    
    private Point? desired_position_ = null;
    private Size? desired_size_ = null;
    private bool show_on_center_;
    /// <summary>
    /// Starts as false rather than null, so the replay always applies a value and clears
    /// CanJoinAllSpaces unless ShowInAllDesktop was set to true.
    /// </summary>
    private bool? desired_show_in_all_desktop_ = false;
    
    private WindowStyle? desired_window_style_ = null;
    
    /// <summary>
    /// With manually_sizing, the minimum and maximum sizes are pinned to 1, which holds the window
    /// at 1x1 until the native setup lifts the limits.
    /// </summary>
    private void PlatformInitialize(bool manually_sizing, bool show_on_center)
    {
        if (manually_sizing)
        {
            MinimumWidth = 1;
            MinimumHeight = 1;
            MaximumWidth = 1;
            MaximumHeight = 1;
        }
        show_on_center_ = show_on_center;
    }
    
    private void PlatformOnHandlerChanged()
    {
        // AppKit windows are configured on the main thread. The call is not awaited here.
        MainThread.InvokeOnMainThreadAsync(async () =>
        {
            NativeWindow = await NSWindow.CreateHolderWaitReady(this);
            
            // Lifts the limits from PlatformInitialize, including the 1x1 pin, before any size is
            // applied.
            MinimumWidth = 0;
            MinimumHeight = 0;
            MaximumWidth = double.PositiveInfinity;
            MaximumHeight = double.PositiveInfinity;
            
            if (desired_window_style_ is { } style)
            {
                PlatformSetWindowStyle(style);
            }

            if (desired_show_in_all_desktop_ is { } show)
            {
                PlatformSetShowInAllDesktop(show);
            }
            
            // PlatformSetWindowSize also writes fixed_size into desired_size_. When a fixed size
            // exists, the desired-size step below reapplies it and replaces any earlier
            // SetWindowSize value.
            if (FixedWindowSize is { } fixed_size)
                PlatformSetWindowSize(fixed_size);
            PlatformSetResizable();
            PlatformSetMovable();
            PlatformSetFrontMost();
            // Centering takes precedence over a stored position. It runs after the size steps, so
            // it works on the final frame.
            if (desired_position_ is {} position && !show_on_center_)
                PlatformSetWindowPosition(position);
            if (desired_size_ is { } size)
                PlatformSetWindowSize(size);

            if (show_on_center_)
            {
                NativeWindow.Center();
            }
            
            PlatformSetVisible();
            PlatformSetTrasnparentWindow();
            PlatformSetIgnoreInteraction();
            
            PlatformSetTrafficLightPosition();
            PlatformSetWindowControlButtonEnabled(WindowControlButton.Maximize);
            PlatformSetWindowControlButtonEnabled(WindowControlButton.Minimize);
            PlatformSetWindowControlButtonEnabled(WindowControlButton.Close);

            NativeWindow.Restorable = false;
            // Raised only after every step above, so handlers can rely on NativeWindow being set
            // and configured.
            PlatformInstanceReady?.Invoke(this, EventArgs.Empty);
        });
    }
    
    /// <summary>
    /// Reapplies the traffic-light position after each size change. Nothing happens when no
    /// position is set or the native window isn't ready.
    /// </summary>
    private void OnPlatformSizeChanged()
    {
        PlatformSetTrafficLightPosition();
    }
    
    /// <summary>
    /// The position is recorded even without a native window so that the replay can use it. Only
    /// the frame origin changes, and the width and height are kept.
    /// </summary>
    private void PlatformSetWindowPosition(Point position)
    {
        desired_position_ = position;
        
        if (NativeWindow is not null)
        {
            var window_frame = NativeWindow.Frame;
            NativeWindow.Frame = new CoreGraphics.CGRect(position.X, position.Y, window_frame.Width, window_frame.Height);
        }
    }

    private void PlatformSetWindowSize(Size size)
    {
        desired_size_ = size;
        
        if (NativeWindow is not null)
        {
            var window_frame = NativeWindow.Frame;
            NativeWindow.Frame = new CoreGraphics.CGRect(window_frame.X, window_frame.Y, size.Width, size.Height);
        }
    }
    
    /// <summary>
    /// Before the native window exists, returns the stored request or 0 (no flags). Otherwise it
    /// casts the live style mask, which relies on WindowStyle and NSWindowStyleMask sharing bit
    /// values.
    /// </summary>
    private WindowStyle PlatformGetWindowStyle()
    {
        if (NativeWindow is null)
        {
            return desired_window_style_ ?? 0;
        }
        return (WindowStyle)NativeWindow.StyleMask;
    }
    
    /// <summary>
    /// The style is stored only while NativeWindow is null. Later sets go straight to the style
    /// mask.
    /// </summary>
    private void PlatformSetWindowStyle(WindowStyle style)
    {
        if (NativeWindow is null)
        {
            desired_window_style_ = style;
            return;
        }
        NativeWindow.StyleMask = (NSWindowStyleMask)style;
    }
    
    /// <summary>
    /// Activates the whole application first, so the window can become key even while another app
    /// is active.
    /// </summary>
    private void PlatformBringToFront()
    {
        if (NativeWindow is null)
        {
            return;
        }
        NSApplication.SharedApplication?.ActivateIgnoringOtherApps(true);
        NativeWindow.MakeKeyAndOrderFront();
    }
    
    private void PlatformOrderWindow(WindowOrder order, GeneralWindow relative_to)
    {
        if (NativeWindow is null || relative_to.NativeWindow is null)
        {
            return;
        }
        var relative_to_window = relative_to.NativeWindow.WindowNumber;
        
        // Any order other than Above places this window below relative_to.
        var mode = order switch
        {
            WindowOrder.Above => NSWindowOrderingMode.NSWindowAbove,
            _ => NSWindowOrderingMode.NSWindowBelow
        };
        
        NativeWindow.OrderWindow(mode, relative_to_window);
    }
    
    private void PlatformDragWindow()
    {
        NativeWindow?.DragWindow();
    }
    
    private void PlatformSetMovable()
    {
        if (NativeWindow is null)
        {
            return;
        }
        NativeWindow.Movable = Movable_;
    }

    private void PlatformSetFrontMost()
    {
        if (NativeWindow is null)
        {
            return;
        }
        
        // FrontMost raises the window to the status window level, which sits above normal
        // application windows.
        NSWindowLevel level = FrontMost_ ? NSWindowLevel.StatusWindowLevel : NSWindowLevel.NormalWindowLevel;
        NativeWindow.WindowLevel = level;
    }

    private void PlatformSetVisible()
    {
        if (NativeWindow is null)
        {
            return;
        }
        NativeWindow.WindowVisibility = Visible_;
    }

    private void PlatformSetTrasnparentWindow()
    {
        if (NativeWindow is null)
        {
            return;
        }

        // Only the true case writes to the native window. With false, nothing is changed.
        if (TransparentWindow_)
        {
            NativeWindow.Opaque = false;
            NativeWindow.SetBackgroundColorToTransparent();
        }
    }

    private void PlatformSetIgnoreInteraction()
    {
        if (NativeWindow is null)
        {
            return;
        }
        NativeWindow.IgnoresMouseEvents = IgnoreInteraction_;
    }
    
    private void PlatformSetResizable()
    {
        if (NativeWindow is null)
        {
            return;
        }
        NativeWindow.Resizable = Resizable;
    }

    private void PlatformSetTrafficLightPosition()
    {
        if (NativeWindow is null)
        {
            return;
        }

        if (TrafficLightPosition is not { } position)
            return;

        NativeWindow.SetTrafficLightPosition(position);
    }

    private void PlatformSetWindowControlButtonEnabled(WindowControlButton button)
    {
        if (NativeWindow is null)
        {
            return;
        }
        // Maximize maps to the zoom button and minimize maps to the miniaturize button. Each
        // button reads its flag from the matching property, and an unknown value throws.
        switch (button)
        {
            case WindowControlButton.Maximize:
                NativeWindow.SetTrafficLightButtonEnabled(NSWindowButton.ZoomButton, MaximizeButtonEnabled);
                break;
            case WindowControlButton.Minimize:
                NativeWindow.SetTrafficLightButtonEnabled(NSWindowButton.MiniaturizeButton, MinimizeButtonEnabled);
                break;
            case WindowControlButton.Close:
                NativeWindow.SetTrafficLightButtonEnabled(NSWindowButton.CloseButton, CloseButtonEnabled);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(button));
        }
    }
    
    /// <summary>
    /// Before the native window exists, returns the stored request (false by default). Afterwards
    /// it reads the live CanJoinAllSpaces flag.
    /// </summary>
    private bool PlatformGetShowInAllDesktop()
    {
        if (NativeWindow is null)
        {
            return desired_show_in_all_desktop_ ?? false;
        }
        return NativeWindow.CollectionBehavior.HasFlag(CollectionBehavior.CanJoinAllSpaces);
    }
    
    private void PlatformSetShowInAllDesktop(bool show)
    {
        if (NativeWindow is null)
        {
            desired_show_in_all_desktop_ = show;
            return;
        }
        
        // Toggles only the CanJoinAllSpaces bit and keeps the other collection-behavior flags.
        if (show)
        {
            NativeWindow.CollectionBehavior |= CollectionBehavior.CanJoinAllSpaces;
        }
        else
        {
            NativeWindow.CollectionBehavior &= ~CollectionBehavior.CanJoinAllSpaces;
        }
    }
}
