/*
 * Provides a borderless, click-through, topmost window spanning the union of all screens that
 * shows the locator overlay while the cursor is reported as shaking. UpdateCursorState is the
 * entry point. Shaking shows the window and restarts a one-shot hide timer. While shaking or the
 * timer is pending, the marker follows the cursor, converted from virtual-screen coordinates to
 * window-relative ones. The window hides when the timer elapses or the primary button goes down.
 * Show and hide are queued on the Dispatcher, and a flag keeps hides from overlapping.
 */
using ScreenInStyle.Models.MousePointerUtility;
using ScreenInStyle.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Numerics;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Windows.UI;
using Windows.UI.Composition;
using DpiHelperExtensions = ScreenInStyle.Views.Common.DpiHelperExtensions;
using Rectangle = System.Drawing.Rectangle;
using Timer = System.Timers.Timer;
using Window = System.Windows.Window;

namespace ScreenInStyle.Views.MousePointerUtility;

/// <summary>
/// MPULocatorWindow.xaml の相互作用ロジック
/// </summary>
[SuppressMessage("Maintainability", "CA1515", Justification = "WPFパーシャルクラス")]
public partial class MPULocatorWindow : Window
{
    private const int GWL_STYLE = -16;
    private const int GWL_EXSTYLE = -20;
    private const int WS_SYSMENU = 0x00080000;
    private const int WS_EX_TOPMOST = 0x00000008;
    private const int WS_EX_TRANSPARENT = 0x00000020;
    private const int WS_EX_TOOLWINDOW = 0x00000080;
    private const int WS_EX_NOACTIVATE = 0x08000000;

    /// <summary>
    /// One-shot (AutoReset false); Enabled stays true while the countdown is pending, which
    /// UpdateCursorState uses to keep moving the marker.
    /// </summary>
    private readonly Timer hideDelayTimer;
    private readonly MousePointer mp = new();

    /// <summary>
    /// Union of all screen bounds; its origin is negative when a monitor sits left of or above the
    /// primary one.
    /// </summary>
    private Rectangle window_rect_;
    /// <summary>
    /// True from the start of HideWindow until the fade has ended and Hide has run.
    /// </summary>
    private bool hiding = false;

    public MPULocatorWindow(double hideDelayMsec)
    {
        this.InitializeComponent();

        this.hideDelayTimer = new Timer(hideDelayMsec);
        this.hideDelayTimer.AutoReset = false;
        this.hideDelayTimer.Elapsed += Timer_Elapsed;
        this.hideDelayTimer.Stop();

        Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

        mp.PrimaryButtonDown += (sender, position) =>
        {
            if (this.IsVisible)
            {
                this.HideWindow();
            }
        };
    }

    /// <summary>
    /// Rebuilds the overlay visuals only once the window has a handle, so the composition host is
    /// resized to the new desktop area.
    /// </summary>
    private void SystemEvents_DisplaySettingsChanged(object? sender, EventArgs e)
    {
        this.SetWindowLocation();

        WindowInteropHelper wih = new(this);
        if (wih.Handle == IntPtr.Zero)
        {
            return;
        }

        MPULocatorOverlayHost.CreateCompositionHostControl();
    }

    private void SetWindowLocation()
    {
        // Example: screens (0,0,1920,1080) and (-1280,0,1280,1024) union to (-1280,0,3200,1080).
        var window_rect = new Rectangle();
        foreach (var screen in System.Windows.Forms.Screen.AllScreens)
        {
            window_rect = Rectangle.Union(window_rect, screen.Bounds);
        }

        this.window_rect_ = window_rect;

        DpiHelperExtensions.SetWindowLocationInPhysicalCoordinate(this, new Rectangle(window_rect.Left, window_rect.Top, window_rect.Width, window_rect.Height));
    }

    /// <summary>
    /// Example: window_rect_.Left of -1280 and cursor X of -100 give marker x = 1180.
    /// </summary>
    public void UpdateCursorState(System.Drawing.Point cursorPosition, bool shaking)
    {
        if (shaking)
        {
            this.ShowWindow();
            this.ResetTimer();
        }

        if (shaking || this.hideDelayTimer.Enabled)
        {
            this.MPULocatorOverlayHost.SetMarkerPosition(
                (float)-window_rect_.Left + cursorPosition.X,
                (float)-window_rect_.Top + cursorPosition.Y);
        }
    }

    /// <summary>
    /// Only acts when hidden. OnShown needs the visuals that are built on the overlay's first
    /// Loaded.
    /// </summary>
    private void ShowWindow()
    {
        if (!this.IsVisible)
        {
            this.Dispatcher.BeginInvoke(new Action(async () =>
            {
                this.Show();
                // Loaded is raised after Show returns, so wait for it before the first OnShown.
                if (!this.MPULocatorOverlayHost.IsLoaded)
                {
                    var loaded = new TaskCompletionSource<bool>();
                    void OnOverlayLoaded(object s, RoutedEventArgs args)
                    {
                        this.MPULocatorOverlayHost.Loaded -= OnOverlayLoaded;
                        loaded.TrySetResult(true);
                    }
                    this.MPULocatorOverlayHost.Loaded += OnOverlayLoaded;
                    await loaded.Task;
                }
                await this.MPULocatorOverlayHost.OnShown();
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }

    private void HideWindow()
    {
        // A second hide request while one is fading is ignored.
        if (!hiding)
        {
            hiding = true;
            this.Dispatcher.BeginInvoke(new Action(async () =>
            {
                await this.MPULocatorOverlayHost.OnHidding();
                this.Hide();
                hiding = false;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }

    private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        this.HideWindow();
    }

    /// <summary>
    /// Stop before Start restarts the full interval instead of continuing the previous countdown.
    /// </summary>
    private void ResetTimer()
    {
        this.hideDelayTimer.Stop();
        this.hideDelayTimer.Start();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // Removes the system menu, then adds no-activate (never takes focus), tool window (no
        // taskbar button), transparent (mouse input passes through) and topmost.
        var hwnd = new WindowInteropHelper(this).Handle;
        var style = NativeMethods.GetWindowLongPtr(hwnd, GWL_STYLE);
        var new_style = style.ToInt32() & ~WS_SYSMENU;
        _ = NativeMethods.SetWindowLongPtr(hwnd, GWL_STYLE, new IntPtr(new_style));

        var ex_style = NativeMethods.GetWindowLongPtr(hwnd, GWL_EXSTYLE);
        var new_ex_style = ex_style.ToInt32() | WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW | WS_EX_TRANSPARENT | WS_EX_TOPMOST;
        _ = NativeMethods.SetWindowLongPtr(hwnd, GWL_EXSTYLE, new IntPtr(new_ex_style));

        this.SetWindowLocation();
    }
}
