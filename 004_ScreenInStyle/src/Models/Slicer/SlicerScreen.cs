using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ScreenInStyle.Common.Layout;
using ScreenInStyle.Models.Common;
using ScreenInStyle.Views.Slicer;

namespace ScreenInStyle.Models.Slicer
{
    /// <summary>
    /// One monitor of the Slicer: its layout's regions on the screen's working area, and the
    /// preview window that shows them while a window is dragged.
    /// </summary>
    public class SlicerScreen
    {
        public Screen Screen { get; }

        public ILayout Layout { get; }

        public Regions Regions
        {
            get => regions;
            private set
            {
                regions = value;
                // With a mergeable screen, hit tests use a 30-pixel margin, so a point near a
                // shared edge can hit more than one region, and PlaceWindow merges them.
                regions.HitTestMargin = mergeable ? 30 : 0;
                // Every regions change is pushed to the preview.
                preview.SetLayout(this);
            }
        }

        public SlicerScreen(Screen screen, ILayout layout, IPreviewScreen previewScreen, bool regionMergeable)
        {
            preview = previewScreen;
            mergeable = regionMergeable;
            Screen = screen;
            Layout = layout;
            latestWorkingArea = Screen.WorkingArea;

            Regions = Layout.GetRegions(Screen.WorkingArea);
        }

        /// <summary>
        /// Places the window over the region(s) under the point; false when no region is there and
        /// the window is left as it is.
        /// </summary>
        public bool PlaceWindow(Point pt, Window targetWindow)
        {
            var hitRegions = Regions.HitTest(pt);
            if (hitRegions.Count() == 0)
            {
                return false;
            }
            var region = hitRegions.Merge();
            targetWindow.PlaceTo(region, Screen);
            return true;
        }

        public void ShowPreview()
        {
            preview.ShowPreview();
        }

        public void HidePreview()
        {
            preview.HidePreview();
        }

        public void ClosePreview()
        {
            preview.ClosePreview();
        }

        public void UpdatePreviewHighlight(Point cursorPoint)
        {
            preview.HighlightPosition(cursorPoint);
        }

        public void RefreshUsingLatestScreenInfo()
        {
            // Regions are recomputed only when the working area actually changed; an empty area is
            // recorded but keeps the old regions.
            if (latestWorkingArea != Screen.WorkingArea)
            {
                latestWorkingArea = Screen.WorkingArea;
                if (Screen.WorkingArea.Width == 0 || Screen.WorkingArea.Height == 0)
                {
                    return;
                }
                Regions = Layout.GetRegions(Screen.WorkingArea);
            }
        }

        private Regions regions;
        private Rectangle latestWorkingArea;
        private readonly IPreviewScreen preview;
        private readonly bool mergeable;
    }
}
