using ScreenInStyle.Models.Slicer;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ScreenInStyle.Views.Slicer
{
    /// <summary>
    /// Draws each region of the current layout as a translucent rectangle, using the darker colour
    /// for regions under the pointer. Regions are in virtual desktop coordinates and are shifted
    /// and scaled into the view.
    /// </summary>
    public class OverlayDrawer : FrameworkElement
    {
        private static class Constants
        {
            public static readonly double Opacity = 0.6;
            public static readonly Brush RegionBrush = new SolidColorBrush(Color.FromRgb(134, 178, 223));
            public static readonly Brush ActiveRegionBrush = new SolidColorBrush(Color.FromRgb(3, 110, 184));
            /// <summary>
            /// Width of the margin (number of pixels).
            /// </summary>
            public static readonly int MarginLength = 3;
        }

        private SlicerScreen slicerScreen = null;
        private List<System.Drawing.Rectangle> activeRegions = new List<System.Drawing.Rectangle>();

        /// <summary>
        /// Sets the layout the screen contains.
        /// </summary>
        public void SetLayout(SlicerScreen layout)
        {
            slicerScreen = layout;
            activeRegions.Clear();
            InvalidateVisual();
        }

        /// <summary>
        /// Activates the regions on the point (virtual desktop coordinates).
        /// </summary>
        public void ActivateRegion(System.Drawing.Point pt)
        {
            if (slicerScreen == null) return;

            var hitResult = slicerScreen.Regions.HitTest(pt).ToList();
            // Skips the redraw while the pointer stays over the same regions.
            if (hitResult.SequenceEqual(activeRegions)) return;

            activeRegions = hitResult;
            InvalidateVisual();
        }

        /// <summary>Cancel activation of any region.</summary>
        public void ResetActivation()
        {
            activeRegions.Clear();
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (slicerScreen == null) return;

            DrawRegions(dc, slicerScreen.Regions, slicerScreen.Screen.WorkingArea, activeRegions, ActualWidth, ActualHeight);
        }

        /// <summary>
        /// Draws regions given in desktop coordinates into a view of the given size that covers
        /// the working area; edges on the working-area border get a double margin.
        /// </summary>
        internal static void DrawRegions(DrawingContext dc, IEnumerable<System.Drawing.Rectangle> regions, System.Drawing.Rectangle workingArea,
            ICollection<System.Drawing.Rectangle> active, double width, double height)
        {
            double hScale = width / workingArea.Width;
            double vScale = height / workingArea.Height;
            int m = Constants.MarginLength;

            dc.PushOpacity(Constants.Opacity);
            foreach (var r in regions)
            {
                int left = m + (r.Left == workingArea.Left ? m : 0);
                int top = m + (r.Top == workingArea.Top ? m : 0);
                int right = m + (r.Right == workingArea.Right ? m : 0);
                int bottom = m + (r.Bottom == workingArea.Bottom ? m : 0);

                double w = r.Width - (left + right);
                double h = r.Height - (top + bottom);
                if (w < 0 || h < 0) continue;

                var drawn = new Rect((r.Left - workingArea.Left + left) * hScale, (r.Top - workingArea.Top + top) * vScale, w * hScale, h * vScale);
                dc.DrawRectangle(active.Contains(r) ? Constants.ActiveRegionBrush : Constants.RegionBrush, null, drawn);
            }
            dc.Pop();
        }
    }
}
