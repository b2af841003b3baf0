/*
 * A GeneralWindow that hides the title text of its scene's title bar on Mac Catalyst 13.1 or
 * later, unless it was built with useTitleBar set to true. The title is hidden only when the
 * handler's platform view is a UIWindow that has a scene title bar.
 */
namespace ScreenInStyle.UI;

public class FramelessWindow : GeneralWindow
{
    public FramelessWindow(Page root, bool manually_sizing = false, bool useTitleBar = false) : base(root, manually_sizing)
    {
        use_title_bar_ = useTitleBar;
    }

    /// <summary>
    /// When true, the title text stays visible.
    /// </summary>
    private readonly bool use_title_bar_;

    protected override void OnHandlerChanged()
    {
        // Runs before the base handler logic, so the title is hidden before GeneralWindow starts
        // its own native setup.
        PlatformOnHandlerChanged();
        base.OnHandlerChanged();
    }

    private void PlatformOnHandlerChanged()
    {
        if (!use_title_bar_ && OperatingSystem.IsMacCatalystVersionAtLeast(13, 1))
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
