/*
 * A MAUI Window that exposes native window traits as properties: resizing, movability, window
 * level, visibility, transparency, click-through, traffic-light placement and buttons, position,
 * size and style. Each setter stores its value in a backing field and then calls the matching
 * platform method, which applies the value at once if the native window exists. The
 * handler-changed setup later replays those fields, so values set early still take effect. Every
 * size change re-places the traffic lights.
 */
namespace ScreenInStyle.UI;

public partial class GeneralWindow : Window
{
    /// <summary>
    /// Raised after the native window has been created and every stored property has been applied.
    /// </summary>
    public event EventHandler? PlatformInstanceReady;
    
    public bool Resizable
    {
        get => Resizable_;
        set
        {
            Resizable_ = value;
            PlatformSetResizable();
        }
    }

    /// <summary>
    /// A non-null size turns Resizable off and resizes the window. Null turns Resizable back on but
    /// leaves the current size as it is.
    /// </summary>
    public Size? FixedWindowSize 
    {
        get => FixedWindowSize_;
        set
        {
            FixedWindowSize_ = value;
            Resizable = (FixedWindowSize_ is null);
            
            if (FixedWindowSize_ is {} fixed_size)
                PlatformSetWindowSize(fixed_size);
        }
    }
    
    public bool Movable
    {
        get => Movable_ ; 
        set
        {
            Movable_ = value;
            PlatformSetMovable();
        }
    }

    public bool FrontMost
    {
        get => FrontMost_;
        set
        {
            FrontMost_ = value;
            PlatformSetFrontMost();
        }
    }

    public bool Visible
    {
        get => Visible_;
        set
        {
            Visible_ = value;
            PlatformSetVisible();
        }
    }

    public bool TransparentWindow
    {
        get => TransparentWindow_;
        set
        {
            TransparentWindow_ = value;
            PlatformSetTrasnparentWindow();
        }
    }
    
    public bool IgnoreInteraction
    {
        get => IgnoreInteraction_;
        set
        {
            IgnoreInteraction_ = value;
            PlatformSetIgnoreInteraction();
        }
    }

    public Point? TrafficLightPosition
    {
        get => TrafficLightPosition_;
        set
        {
            TrafficLightPosition_ = value;
            PlatformSetTrafficLightPosition();
        }
    }

    public bool CloseButtonEnabled
    {
        get => CloseButtonEnabled_;
        set
        {
            CloseButtonEnabled_ = value;
            PlatformSetWindowControlButtonEnabled(WindowControlButton.Close);
        }
    }
    
    public bool MinimizeButtonEnabled
    {
        get => MinimizeButtonEnabled_;
        set
        {
            MinimizeButtonEnabled_ = value;
            PlatformSetWindowControlButtonEnabled(WindowControlButton.Minimize);
        }
    }
    
    public bool MaximizeButtonEnabled
    {
        get => MaximizeButtonEnabled_;
        set
        {
            MaximizeButtonEnabled_ = value;
            PlatformSetWindowControlButtonEnabled(WindowControlButton.Maximize);
        }
    }

    /// <summary>
    /// Null until the native window exists. The int casts drop fractions, so an X of 10.7 becomes
    /// 10.
    /// </summary>
    public System.Drawing.Rectangle? Frame => NativeWindow?.Frame is { } frame 
        ? new System.Drawing.Rectangle((int) frame.X, (int) frame.Y, (int) frame.Width, (int) frame.Height)
        : null;

    /// <summary>
    /// These defaults are what the native setup applies when no setter was called: resizable,
    /// movable, visible, normal level, not transparent, accepting clicks, and all buttons enabled.
    /// </summary>
    private bool Resizable_ = true;
    private Size? FixedWindowSize_ = null;
    private bool Movable_ = true;
    private bool FrontMost_ = false;
    private bool Visible_ = true;
    private bool TransparentWindow_ = false;
    private bool IgnoreInteraction_ = false;
    private Point? TrafficLightPosition_ = null;

    private bool CloseButtonEnabled_ = true;
    private bool MinimizeButtonEnabled_ = true;
    private bool MaximizeButtonEnabled_ = true;

    /// <summary>
    /// The second argument reaches PlatformInitialize as manually_sizing, which holds the window at
    /// 1x1 until native setup. This constructor never centers the window.
    /// </summary>
    public GeneralWindow(Page root, bool initially_hidden = false) : base(root)
    {
        PlatformInitialize(initially_hidden, false);
        SizeChanged += (_, _) =>
        {
            OnPlatformSizeChanged();
        };
    }

    /// <summary>
    /// Same as the constructor above, except that show_on_center makes native setup center the
    /// window and ignore any stored position.
    /// </summary>
    public GeneralWindow(Page root, bool show_on_center, bool initially_hidden) : base(root)
    {
        PlatformInitialize(initially_hidden, show_on_center);
        SizeChanged += (_, _) =>
        {
            OnPlatformSizeChanged();
        };
    }
    
    public void SetWindowPosition(Point position)
    {
        PlatformSetWindowPosition(position);
    }

    public void SetWindowSize(Size size)
    {
        PlatformSetWindowSize(size);
    }
    
    public void BringToFront()
    {
        PlatformBringToFront();
    }

    public void OrderWindow(WindowOrder order, GeneralWindow relative_to)
    {
        PlatformOrderWindow(order, relative_to);
    }
    
    public void DragWindow()
    {
        PlatformDragWindow();
    }

    /// <summary>
    /// WindowStyle and ShowInAllDesktop have no backing field here. The platform code reads either
    /// the native window or its pending value.
    /// </summary>
    public WindowStyle WindowStyle
    {
        get => PlatformGetWindowStyle();
        set => PlatformSetWindowStyle(value);
    }

    public bool ShowInAllDesktop
    {
        get => PlatformGetShowInAllDesktop();
        set => PlatformSetShowInAllDesktop(value);
    }
    
    protected override void OnHandlerChanged()
    {
        PlatformOnHandlerChanged();
        base.OnHandlerChanged();
    }
}
