/*
 * Binds one screen to a layout and keeps the hit-test regions and the preview view in step with
 * them. Assigning Screen or Layout recomputes Regions from the working area. Each Regions
 * assignment sets the hit-test margin and pushes the layout to the preview.
 * RefreshUsingLatestScreenInfo recomputes only when the working area has changed and is non-empty.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Point = System.Drawing.Point;
using ScreenInStyle.AppSettings;
using ScreenInStyle.Common.Layout;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Slicer.Layout;
using ScreenInStyle.Slicer.Views;

namespace ScreenInStyle.Slicer;

public class SlicerScreen
{
    public Screen Screen
    {
        get => screen;
        [MemberNotNull(nameof(screen))]
        set
        {
            screen = value;
            // Recording the area here means a later refresh sees no change unless the screen
            // reports a different working area.
            latestWorkingArea = Screen.WorkingArea;
            // In the constructor, Layout is still unset at this point, so regions are first
            // computed when Layout is assigned.
            if (Layout != null)
            {
                Regions = Layout.GetRegions(Screen.WorkingArea);
            }
        }
    }

    public ILayout Layout
    {
        get => layout;
        [MemberNotNull(nameof(layout))]
        set
        {
            layout = value;
            if (Screen != null!)
            {
                Regions = Layout.GetRegions(Screen.WorkingArea);
            }
        }
    }

    public Regions Regions
    {
        get => regions;
        [MemberNotNull(nameof(regions))]
        private set
        {
            regions = value;
            // Mergeable screens get a hit-test margin of 30; otherwise the margin is 0.
            regions.HitTestMargin = mergeable ? 30 : 0;
            preview.SetLayout(this);
        }
    }

    public SlicerScreen(Screen screen, ILayout layout, IPreviewScreen previewScreen, bool regionMergeable)
    {
        preview = previewScreen;
        mergeable = regionMergeable;
        Screen = screen;
        Layout = layout;

        Regions = Layout.GetRegions(Screen.WorkingArea);
    }

    public bool PlaceWindow(Point pt, IWindow targetWindow)
    {
        // A point may hit several regions; they are merged into one rectangle before placing.
        var hitRegions = Regions.HitTest(pt);
        // With no hit, the method returns false and the window is left where it is.
        if (hitRegions.Count() == 0)
        {
            return false;
        }
        var region = hitRegions.Merge();
        targetWindow.PlaceTo(region, Screen);
        return true;
    }

    public void PreparePreview()
    {
        preview.Create();
    }

    public void DestroyPreview()
    {
        preview.Destroy();
    }

    public void ShowPreview()
    {
        preview.ShowPreview();
    }

    public void HidePreview()
    {
        preview.HidePreview();
    }

    public void UpdatePreviewHighlight(Point cursorPoint)
    {
        preview.HighlightPosition(cursorPoint);
    }

    public void RefreshUsingLatestScreenInfo()
    {
        if (latestWorkingArea != Screen.WorkingArea)
        {
            latestWorkingArea = Screen.WorkingArea;
            // The new area is recorded even when it has zero size, so the old regions stay until a
            // later change brings a non-empty area.
            if (Screen.WorkingArea.Width == 0 || Screen.WorkingArea.Height == 0)
            {
                return;
            }
            Regions = Layout.GetRegions(Screen.WorkingArea);
        }
    }

    private Screen screen = null!;
    private ILayout layout = null!;
    private Regions regions = null!;
    private Rectangle latestWorkingArea;
    private readonly IPreviewScreen preview;
    private readonly bool mergeable;
}
