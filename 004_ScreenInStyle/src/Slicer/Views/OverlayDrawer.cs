using System.Drawing;
using ScreenInStyle.Common.Layout;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ScreenInStyle.Slicer.Views
{
    /// <summary>
    /// Draws each region of the current layout as a translucent rectangle, using the darker colour
    /// for regions under the pointer. Regions are in virtual desktop coordinates and are shifted
    /// and scaled into the view.
    /// </summary>
    internal class OverlayDrawer : IDrawable
    {
        private static class Constants
        {
            /// <summary>
            /// Region's opacity (to background)
            /// </summary>
            public static readonly double Opacity = 0.6;
            /// <summary>
            /// Unfocused region's color.
            /// </summary>
            public static readonly Microsoft.Maui.Graphics.Color RegionColor = Microsoft.Maui.Graphics.Color.FromRgb(134, 178, 223);
            /// <summary>
            /// Focused region's color.
            /// </summary>
            public static readonly Microsoft.Maui.Graphics.Color ActiveRegionColor = Microsoft.Maui.Graphics.Color.FromRgb(3, 110, 184);
            /// <summary>
            /// Width of the margin (number of pixels).
            /// </summary>
            public static readonly int MarginLength = 3;
        }

        private Regions? RegionLayout = null;
        private System.Drawing.Rectangle ScreenWorkingArea = System.Drawing.Rectangle.Empty;
        private IEnumerable<System.Drawing.Rectangle> ActiveRegions = [];

        private readonly GraphicsView view_;

        public OverlayDrawer(GraphicsView view)
        {
            view_ = view;
            view_.Drawable = this;
        }
        /// <summary>
        /// Sets the layout the screen contains.
        /// </summary>
        /// <param name="layout">Layout to be applied</param>
        public void SetLayout(SlicerScreen layout)
        {
            RegionLayout = layout.Regions;
            ScreenWorkingArea = layout.Screen.WorkingArea;
            ActiveRegions = [];
            view_.Invalidate();
        }

        /// <summary>
        /// Activates region on the point.
        /// </summary>
        /// <param name="pt">Location to find region. Must be described in virtual desktop's coordinate.</param>
        public void ActivateRegion(System.Drawing.Point pt)
        {
            if(RegionLayout == null) return;

            var hit_result = RegionLayout.HitTest(pt);
            // Skips the redraw while the pointer stays over the same regions; SequenceEqual also
            // compares their order.
            if(hit_result.SequenceEqual(ActiveRegions)) return;

            ActiveRegions = hit_result;
            view_.Invalidate();
        }

        /// <summary>Cancel activation of any region.</summary>
        public void ResetActivation()
        {
            ActiveRegions = [];
            view_.Invalidate();
        }

        /// <summary>
        /// Called by Microsoft.Maui.Graphics.IDrawable implemented GraphicsView
        /// </summary>
        /// <param name="canvas">Canvas to be drawn on</param>
        /// <param name="dirtyRect">Dirty region</param>
        public void Draw(ICanvas canvas, Microsoft.Maui.Graphics.RectF dirtyRect)
        {
            Render(canvas, dirtyRect);
        }

        /// <summary>
        /// Renders layout.
        /// </summary>
        /// <param name="canvas">Canvas to be drawn on</param>
        /// <param name="dirtyRect">Dirty region.</param>
        private void Render(ICanvas canvas, Microsoft.Maui.Graphics.RectF dirtyRect)
        {
            if (RegionLayout == null) return;

            // Scale from screen pixels to view units. Example: a 2560-wide working area drawn into
            // a 1280-wide view gives hScale 0.5.
            float hScale = (float)dirtyRect.Width / ScreenWorkingArea.Width;
            float vScale = (float)dirtyRect.Height / ScreenWorkingArea.Height;

            // The alpha applies to every fill below, so both colours are drawn at 60% opacity.
            canvas.Alpha = (float)Constants.Opacity;

            foreach (var r in RegionLayout)
            {
                var margins = CalcMargin(r);

                // Moves the region from desktop coordinates to coordinates relative to the working
                // area and insets it by its margins before scaling.
                var r_left = r.Left - ScreenWorkingArea.Left + margins.Left;
                var r_top = r.Top - ScreenWorkingArea.Top + margins.Top;
                var r_width = r.Width - (margins.Left + margins.Right);
                var r_height = r.Height - (margins.Top + margins.Bottom);

                if (r_width < 0) break;
                if (r_height < 0) return;

                var r_drawn = new Microsoft.Maui.Graphics.Rect(r_left * hScale, r_top * vScale, r_width * hScale, r_height * vScale);

                // Regions are matched by Rectangle value equality.
                if (ActiveRegions?.Contains(r) == true)
                {
                    canvas.FillColor = Constants.ActiveRegionColor;
                    canvas.FillRectangle(r_drawn);
                }
                else
                {
                    canvas.FillColor = Constants.RegionColor;
                    canvas.FillRectangle(r_drawn);
                }
            }
        }

        /// <summary>
        /// Calculate the margin of the region.
        /// </summary>
        /// <param name="rect">Region to calculate margin</param>
        /// <returns>Calculated <b>MAUI</b> Thickness.</returns>
        private Microsoft.Maui.Thickness CalcMargin(System.Drawing.Rectangle rect)
        {
            var common_margin = Constants.MarginLength;
            var left = common_margin;
            var top = common_margin;
            var right = common_margin;
            var bottom = common_margin;

            // Edges on the working-area border get a double margin. Example: with MarginLength 3
            // an inner edge is inset 3 and a border edge 6, so neighbours sit 6 apart, the same as
            // the outer gap.
            if (rect.Left == ScreenWorkingArea.Left) left += common_margin;
            if (rect.Top == ScreenWorkingArea.Top) top += common_margin;
            if (rect.Right == ScreenWorkingArea.Right) right += common_margin;
            if (rect.Bottom == ScreenWorkingArea.Bottom) bottom += common_margin;

            return new Microsoft.Maui.Thickness(left, top, right, bottom);
        }
    }
}
