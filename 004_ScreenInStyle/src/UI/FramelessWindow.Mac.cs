namespace ScreenInStyle.UI;

/// <summary>
/// Window whose title text is hidden on Mac Catalyst 13.1 and later. Everything else comes from
/// GeneralWindow.
/// </summary>
public class FramelessWindow : GeneralWindow
{
    public FramelessWindow(Page root, bool manually_sizing = false) : base(root, manually_sizing)
    {
    }

    protected override void OnHandlerChanged()
    {
        // The title is hidden before the base class starts its native window setup.
        PlatformOnHandlerChanged();
        base.OnHandlerChanged();
    }

    private void PlatformOnHandlerChanged()
    {
        if (OperatingSystem.IsMacCatalystVersionAtLeast(13, 1))
        {
            if (Handler?.PlatformView is UIKit.UIWindow window)
            {
                if (window.WindowScene?.Titlebar is {} titlebar)
                {
                    titlebar.TitleVisibility = UIKit.UITitlebarTitleVisibility.Hidden;
                }
            }
        }
    }
}
