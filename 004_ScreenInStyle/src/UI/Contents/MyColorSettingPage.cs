/*
 * Draws a layout icon in a view that ignores taps. IconDrawer exposes four bindable properties:
 * the layout, frame thickness, separator thickness and line color. A change to any of them copies
 * all four current values into its LayoutIconDrawer and invalidates the view so it redraws. On
 * redraw, LayoutIconDrawer outlines each region that the layout returns for the view's size. It
 * then paints a solid frame band around the edge. Nothing is drawn while no layout is set.
 */
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Platform;
using ScreenInStyle.UI.Common;
using ScreenInStyle.Slicer.Layout;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Emit;
using Microsoft.Maui.Controls.Xaml.Diagnostics;

namespace ScreenInStyle.UI.Contents
{
    /// <summary>
    /// マイカラー設定ページ用 実装
    /// </summary>
    public partial class MyColorSettingPage : SisContentPage
    {
    }


    public class IconDrawer : GraphicsView
    {
        /// <summary>
        /// All four properties share OnLayoutChanged, so changing any one of them resends every
        /// current value to the drawer.
        /// </summary>
        public static readonly BindableProperty LayoutProperty =
            BindableProperty.Create(nameof(Layout), typeof(ScreenInStyle.Slicer.Layout.ILayout), typeof(IconDrawer), propertyChanged: OnLayoutChanged);

        public static readonly BindableProperty FrameThicknessProperty =
            BindableProperty.Create(nameof(FrameThickness), typeof(float), typeof(IconDrawer), propertyChanged: OnLayoutChanged);

        public static readonly BindableProperty SeparatorThicknessProperty =
            BindableProperty.Create(nameof(SeparatorThickness), typeof(float), typeof(IconDrawer), propertyChanged: OnLayoutChanged);

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(IconDrawer), propertyChanged: OnLayoutChanged);
        public ScreenInStyle.Slicer.Layout.ILayout? Layout
        {
            get => (ScreenInStyle.Slicer.Layout.ILayout?)GetValue(LayoutProperty);
            set => SetValue(LayoutProperty, value);
        }

        public float FrameThickness
        {
            get => (float)GetValue(FrameThicknessProperty);
            set => SetValue(FrameThicknessProperty, value);
        }

        public float SeparatorThickness
        {
            get => (float)GetValue(SeparatorThicknessProperty);
            set => SetValue(SeparatorThicknessProperty, value);
        }

        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        /// <summary>
        /// Draw reads only the values copied in by SetLayout, not the bindable properties.
        /// </summary>
        private readonly LayoutIconDrawer drawer_;

        public IconDrawer()
        {
            drawer_ = new LayoutIconDrawer();
            Drawable = drawer_;
            InputTransparent = true;	// タップ操作を受け付けないようにする
        }

        /// <summary>
        /// A bindable that is not an IconDrawer is ignored.
        /// </summary>
        private static void OnLayoutChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as IconDrawer)?.UpdateIcon();
        }

        private void UpdateIcon()
        {
            // アイコンの更新を行う
            drawer_.SetLayout(Layout, FrameThickness, SeparatorThickness, LineColor);
            // The drawer only stores values, so the view must be invalidated before the new values
            // appear on screen.
            Invalidate();
        }
    }


    internal class LayoutIconDrawer : IDrawable
    {
        private ScreenInStyle.Slicer.Layout.ILayout? Layout;
        private float FrameThickness;
        private float SeparatorThickness;
        private Color LineColor;


        public void SetLayout(ScreenInStyle.Slicer.Layout.ILayout? layout, float frameThickness, float separatorThickness, Color lineColor)
        {
            Layout = layout;
            FrameThickness = frameThickness;
            SeparatorThickness = separatorThickness;
            LineColor = lineColor;
        }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            if (Layout != null)
            {
                // レイアウトの表示
                canvas.StrokeColor = LineColor;
                canvas.StrokeSize = SeparatorThickness;
                canvas.Antialias = false;
                // Regions are requested for the view size truncated to integers, so a width of
                // 40.7 passes 40. Each region is outlined with a stroke of SeparatorThickness.
                Layout.GetRegions(new(0, 0, (int)dirtyRect.Width, (int)dirtyRect.Height)).ForEach(x=>{
                    canvas.DrawRectangle(x.X, x.Y, x.Width, x.Height);
                });


                // 枠の表示
                // ODDの出力一部サイトが、表示枠のもっとも内側に1pxの塗り足しを追加するため
                // アイコンの枠をアウトラインで引くと、should上の1pxが横長になることがあるので外径と内径で塗りつぶし
                PathF frame = new PathF();
                frame.AppendRectangle(0, 0, dirtyRect.Width, dirtyRect.Height);
                // The inner rectangle is inset by FrameThickness on every side. For example, a
                // 40×30 view with a thickness of 2 gives an inner rectangle of 2,2,36,26, leaving
                // a band 2 wide.
                frame.AppendRectangle(FrameThickness, FrameThickness, dirtyRect.Width - FrameThickness * 2, dirtyRect.Height - FrameThickness * 2);
                canvas.FillColor = LineColor;
                canvas.StrokeSize = 0;
                // EvenOdd leaves the inner rectangle unfilled, so only the band is painted, and it
                // covers the region outlines at the border.
                canvas.FillPath(frame, WindingMode.EvenOdd);
            }
        }
    }
}
