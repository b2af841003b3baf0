namespace ScreenInStyle.UI.Contents.HotkeyOsd;

using ScreenInStyle.MonitorManagement;

/// <summary>
/// ホットキー操作の結果を画面に重ねて表示する
/// </summary>
public interface IOsdManager
{
    void ShowOsd(OsdType type, int display_value, double slicer_percentage, TimeSpan display_duration, Screen target_screen);

    void HideOsd();
}
