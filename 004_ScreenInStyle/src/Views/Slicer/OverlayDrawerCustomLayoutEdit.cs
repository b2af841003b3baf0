using ScreenInStyle.Models.Slicer;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ScreenInStyle.Views.Slicer
{
    /// <summary>
    /// Draws the custom layout being edited and the divide bar that a click would add (or, while a
    /// line is grabbed, the line being dragged).
    /// </summary>
    public class OverlayDrawerCustomLayoutEdit : FrameworkElement
    {
        private static readonly Pen DevideBarPen = new Pen(new SolidColorBrush(Color.FromRgb(3, 110, 184)), 3);
        private static readonly Pen GrabbedBarPen = new Pen(Brushes.OrangeRed, 3);

        private SlicerScreenCustomLayoutEdit customLayout = null;
        private List<System.Drawing.Rectangle> regions = new List<System.Drawing.Rectangle>();
        private List<System.Drawing.Rectangle> activeRegions = new List<System.Drawing.Rectangle>();
        private System.Drawing.Point? devideBarPoint = null;
        private bool isHorizontal;
        private bool grabLine;

        public void SetLayout(SlicerScreenCustomLayoutEdit layout)
        {
            customLayout = layout;
            regions = layout.Layout.GetRegions(layout.Screen.WorkingArea).ToList();
            activeRegions.Clear();
            InvalidateVisual();
        }

        /// <summary>
        /// Point in desktop coordinates; the bar runs across the region under the point.
        /// </summary>
        public void SetDevideBar(System.Drawing.Point point, bool isHorizontal, bool grabLine)
        {
            devideBarPoint = point;
            this.isHorizontal = isHorizontal;
            this.grabLine = grabLine;
            InvalidateVisual();
        }

        public void ActivateRegion(System.Drawing.Point pt)
        {
            var hitResult = regions.Where(r => r.Contains(pt)).ToList();
            if (hitResult.SequenceEqual(activeRegions)) return;

            activeRegions = hitResult;
            InvalidateVisual();
        }

        public void ResetActivation()
        {
            activeRegions.Clear();
            InvalidateVisual();
        }

        /// <summary>
        /// Forgets the edited layout when the editor closes.
        /// </summary>
        public void CloseEditScreen()
        {
            customLayout = null;
            regions.Clear();
            activeRegions.Clear();
            devideBarPoint = null;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (customLayout == null) return;

            var workingArea = customLayout.Screen.WorkingArea;
            OverlayDrawer.DrawRegions(dc, regions, workingArea, activeRegions, ActualWidth, ActualHeight);

            if (devideBarPoint is System.Drawing.Point pt)
            {
                var target = regions.Where(r => r.Contains(pt)).Cast<System.Drawing.Rectangle?>().FirstOrDefault() ?? workingArea;
                double hScale = ActualWidth / workingArea.Width;
                double vScale = ActualHeight / workingArea.Height;
                double x = (pt.X - workingArea.Left) * hScale;
                double y = (pt.Y - workingArea.Top) * vScale;
                var pen = grabLine ? GrabbedBarPen : DevideBarPen;
                if (isHorizontal)
                {
                    dc.DrawLine(pen, new Point((target.Left - workingArea.Left) * hScale, y), new Point((target.Right - workingArea.Left) * hScale, y));
                }
                else
                {
                    dc.DrawLine(pen, new Point(x, (target.Top - workingArea.Top) * vScale), new Point(x, (target.Bottom - workingArea.Top) * vScale));
                }
            }
        }
    }
}
