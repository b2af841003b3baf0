/*
 * Turns touches on a MAUI GraphicsView into a marker position normalized to the control's [0, 1]
 * square, and draws that marker through GraphicsDrawable. NormalizedMarkerPosition is a two-way
 * bindable property, so it both takes positions from outside and reports dragged ones, and each
 * change redraws the marker. AdjustableArea is published one-way-to-source on every size
 * allocation as the inner rectangle that keeps the whole marker circle visible.
 */
using Microsoft.Maui.Graphics;
using Point = Microsoft.Maui.Graphics.Point;
using PointF = Microsoft.Maui.Graphics.PointF;
using Rect = Microsoft.Maui.Graphics.Rect;

namespace ScreenInStyle.UI.Contents
{
    internal class GainPanelGraphicsView : GraphicsView
    {
        private GraphicsDrawable drawable;

        public GainPanelGraphicsView() : base()
        {
            drawable = new GraphicsDrawable();
            this.Drawable = drawable;
            this.StartInteraction += SignatureView_StartInteraction;
            this.DragInteraction += SignatureView_DragInteraction;
            this.EndInteraction += SignatureView_EndInteraction;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs first because the pixel position depends on the new Width and Height.
            this.UpdateMarkerPosition();
            // NOTE: drawableのパディングの値とあわせるように計算してください
            float pixel_padding = drawable.MarkerSize / 2.0f + 1;
            // Padding is half the marker plus one pixel; with MarkerSize 10 and a 300-wide view it
            // is 6 px, giving Left 0.02 and Right 0.98.
            this.AdjustableArea = new Rect
            {
                Left = (0 + pixel_padding) / this.Width,
                Top = (0 + pixel_padding) / this.Height,
                Right = (this.Width - pixel_padding) / this.Width,
                Bottom = (this.Height - pixel_padding) / this.Height
            };
        }

        private void SignatureView_StartInteraction(object? sender, Microsoft.Maui.Controls.TouchEventArgs e)
        {
            // Only the first touch point is used; the start, drag and end handlers all make the
            // same update.
            PointF touchPoint = e.Touches[0];
            UpdateByDraggedPoint(touchPoint);
        }

        private void SignatureView_EndInteraction(object? sender, Microsoft.Maui.Controls.TouchEventArgs e)
        {
            PointF touchPoint = e.Touches[0];
            UpdateByDraggedPoint(touchPoint);
        }

        private void SignatureView_DragInteraction(object? sender, Microsoft.Maui.Controls.TouchEventArgs e)
        {
            PointF touchPoint = e.Touches[0];
            UpdateByDraggedPoint(touchPoint);
        }

        private void UpdateByDraggedPoint(PointF point)
        {
            if (!IsEnabled)
                return;
            // Clamping into the padded area keeps the marker whole even for a touch on the border
            // or outside the view; x = 2 in a 300-wide view becomes 0.02.
            double normalized_padding_x = Math.Clamp(point.X / this.Width, this.AdjustableArea.Left, this.AdjustableArea.Right);
            double normalized_padding_y = Math.Clamp(point.Y / this.Height, this.AdjustableArea.Top, this.AdjustableArea.Bottom);

            // Setting the bindable property runs its changed callback, which redraws, and sends
            // the value out through a two-way binding.
            this.NormalizedMarkerPosition = new(normalized_padding_x, normalized_padding_y);
        }

        /// <summary>
        /// The propertyChanged callback redraws whether the new value came from a binding or from a
        /// touch.
        /// </summary>
        public static readonly BindableProperty NormalizedMarkerPositionProperty =
            BindableProperty.Create("NormalizedMarkerPosition", typeof(Point), typeof(GainPanelGraphicsView),
                defaultValue: new Point(0, 0), defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, _, _) => (bindable as GainPanelGraphicsView)?.UpdateMarkerPosition());
        /// <summary>
        /// <see cref="https://learn.microsoft.com/ja-jp/dotnet/maui/user-interface/graphics/?view=net-maui-7.0#draw-using-direct-x-y-coordinates">要素に対する座標</see>を
        /// [0, 0]から[1, 1]の範囲に正規化したマーカーの位置
        /// </summary>
        public Point NormalizedMarkerPosition
        {
            get => (Point)GetValue(NormalizedMarkerPositionProperty);
            set => SetValue(NormalizedMarkerPositionProperty, value);
        }

        /// <summary>
        /// With OneWayToSource the view only publishes this rectangle; values on the binding source
        /// do not flow back.
        /// </summary>
        public static readonly BindableProperty AdjustableAreaProperty =
            BindableProperty.Create("AdjustableArea", typeof(Rect), typeof(GainPanelGraphicsView),
                defaultValue: new Rect(0, 0, 1, 1), defaultBindingMode: BindingMode.OneWayToSource);
        /// <summary>
        /// touch操作によるマーカー座標の移動範囲（正規化された座標）。
        /// マーカーの大きさの分だけ[0, 0]から[1, 1]の範囲より内側になる
        /// </summary>
        public Rect AdjustableArea
        {
            get => (Rect)GetValue(AdjustableAreaProperty);
            set => SetValue(AdjustableAreaProperty, value);
        }

        private void UpdateMarkerPosition()
        {
            // Positions outside the unit square, such as a gain beyond the ±20 window, hide the
            // marker rather than drawing it off the view.
            if (this.NormalizedMarkerPosition.X >= 0 && this.NormalizedMarkerPosition.X <= 1 &&
                this.NormalizedMarkerPosition.Y >= 0 && this.NormalizedMarkerPosition.Y <= 1)
            {
                this.drawable.SetMarker(new((float)(this.Width * this.NormalizedMarkerPosition.X),
                                            (float)(this.Height * this.NormalizedMarkerPosition.Y)));
            }
            else
            {
                this.drawable.ClearMarker();
            }
            // Requests a redraw so Draw sees the updated point list.
            this.Invalidate();
        }
    }
}
