/*
 * Shows a small borderless, click-through window on a chosen screen for a set time, then hides it.
 * Start must run first to build and open the hidden window; until then ShowOsd and HideOsd do
 * nothing. ShowOsd stops the one-shot timer and sets its interval. It then, on the window's
 * dispatcher, moves the window, updates the shared view model, makes the window visible and starts
 * the timer. The timer's Elapsed handler calls HideOsd.
 */
namespace ScreenInStyle.UI.Contents.HotkeyOsd;

using ScreenInStyle.MonitorManagement;
using Microsoft.Maui.Graphics;
using System.Diagnostics.CodeAnalysis;
using System.Timers;

public partial class OsdManager : IOsdManager, IScreenInStyleFunctionService
{
    private readonly IWindowService window_service_;

    private readonly System.Timers.Timer osd_timer_;
    private FramelessWindow? osd_window_;
    private OsdViewViewModel osd_vm_ = new();
    private readonly Size window_size_ = new Size(300, 55);
    private readonly Point margin_of_window_ = new Point(100, 50);

    public OsdManager(IWindowService window_service)
    {
        window_service_ = window_service;
        // AutoReset is off, so each ShowOsd leads to exactly one hide. Elapsed runs on a
        // thread-pool thread, which is why HideOsd dispatches to the window.
        osd_timer_ = new System.Timers.Timer
        {
            AutoReset = false
        };
        osd_timer_.Elapsed += OnOsdTimerTimeout;
    }

    public void Start()
    {
        CreateWindow();
        window_service_.OpenWindow(osd_window_);
    }

    public void ShowOsd(OsdType type, int display_value, double slicer_percentage, TimeSpan display_duration, Screen target_screen)
    {
        if (osd_window_ == null)
            return;

        // Stopping first restarts the countdown, so a second call during display extends it by the
        // new duration. The duration must be positive because Timer.Interval rejects zero or less.
        osd_timer_.Stop();
        osd_timer_.Interval = display_duration.TotalMilliseconds;

        osd_window_.Dispatcher.Dispatch(() =>
        {
            osd_window_.SetWindowPosition(GetOsdPosition(target_screen));
            osd_vm_.SetValue(type, display_value, slicer_percentage);
            ShowOsd();
        });
    }

    public void HideOsd()
    {
        if (osd_window_ == null)
            return;

        osd_window_.Dispatcher.Dispatch(() =>
        {
            osd_window_.Visible = false;
        });
    }

    [MemberNotNull(nameof(osd_window_))]
    private void CreateWindow()
    {
        osd_window_ = new FramelessWindow(new OsdView(osd_vm_), useTitleBar: true)
        {
            FixedWindowSize = window_size_,
            TransparentWindow = true,
            MinimizeButtonEnabled = false,
            MaximizeButtonEnabled = false,
            CloseButtonEnabled = false,
            FrontMost = true,
            IgnoreInteraction = true,
            Visible = false,
            WindowStyle = WindowStyle.Borderless,
            ShowInAllDesktop = true,
        };
    }

    private void ShowOsd()
    {
        if (osd_window_ == null)
            return;
        osd_window_.Visible = true;
        osd_timer_.Start();
    }

    private void OnOsdTimerTimeout(object? sender, System.Timers.ElapsedEventArgs e)
    {
        HideOsd();
    }
}
