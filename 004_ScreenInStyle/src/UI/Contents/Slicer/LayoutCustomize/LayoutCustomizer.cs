/*
 * Holds at most one CustomizeWindowManager for a screen and base layout, and reports its outcome
 * through Done: the finished layout, or null when canceled. Opening replaces any current manager,
 * and either outcome closes the manager before Done is raised.
 */
namespace ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;

using ScreenInStyle.Slicer.Layout;
using ScreenInStyle.MonitorManagement;

public class LayoutCustomizer : ILayoutCustomizer
{
    public event EventHandler<ILayout?>? Done;

    private IWindowService window_service_;
    private CustomizeWindowManager? customize_window_manager_;

    public LayoutCustomizer(IWindowService window_service)
    {
        this.window_service_ = window_service;
    }

    public void OpenCustomizer(Screen target_screen, ILayout base_layout)
    {
        CloseCustomizer();
        customize_window_manager_ = new CustomizeWindowManager(target_screen, base_layout, window_service_);
        customize_window_manager_.Done += OnDone;
        customize_window_manager_.Canceled += OnCanceled;
        customize_window_manager_.ShowCustomizeWindows();
    }

    public void CloseCustomizer()
    {
        if (customize_window_manager_ != null)
        {
            // Handlers are removed before closing, so the discarded manager can no longer call
            // back into this instance.
            customize_window_manager_.Done -= OnDone;
            customize_window_manager_.Canceled -= OnCanceled;
            customize_window_manager_.CloseCustomizeWindows();
            customize_window_manager_ = null;
        }
    }

    private void OnDone(object? sender, ILayout layout)
    {
        // Closing before raising Done lets a handler call OpenCustomizer without its new manager
        // being closed right afterwards.
        CloseCustomizer();
        Done?.Invoke(this, layout);
    }

    private void OnCanceled(object? sender, EventArgs e)
    {
        CloseCustomizer();
        Done?.Invoke(this, null);
    }
}
