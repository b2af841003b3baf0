namespace ScreenInStyle.UI.Contents.HotkeyOsd;

using ScreenInStyle.MonitorManagement;
using Microsoft.Maui.Graphics;

public partial class OsdManager
{
    public void Stop()
    {
        osd_timer_.Stop();
        if (osd_window_ != null)
        {
            window_service_.CloseWindow(osd_window_);
            osd_window_ = null;
        }
    }

    /// <summary>
    /// The OSD sits at the lower right of the target screen's working area, <see cref="margin_of_window_"/> inside it.
    /// </summary>
    private Point GetOsdPosition(Screen target_screen)
    {
        var area = target_screen.WorkingArea;
        return new Point(area.Right - window_size_.Width - margin_of_window_.X,
                         area.Bottom - window_size_.Height - margin_of_window_.Y);
    }
}
