/*
 * Draws a see-through overlay that outlines the edit regions of a screen-split layout and paints a
 * border along the view's edge. EditDrawer holds the bindable layout, thickness and colour values.
 * Any change to one of them copies all four into its LayoutEditDrawer and invalidates the view,
 * after which the graphics system calls Draw. Draw strokes each edit region at the separator
 * thickness, then fills a frame band of the frame thickness.
 */
using ScreenInStyle.Slicer.Layout;
using ScreenInStyle.Hotkey.Layout;
using Color = Microsoft.Maui.Graphics.Color;

namespace ScreenInStyle.UI.Contents
{
    /// <summary>
    /// 編集用描画コントロール
    /// </summary>
    public class EditDrawer : GraphicsView
    {
        /// <summary>画面分割レイアウトのObservableオブジェクト</summary>
        public static readonly BindableProperty LayoutProperty = BindableProperty.Create(nameof(Layout), typeof(ILayout), typeof(EditDrawer), defaultValue: default(ILayout), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnLayoutChanged);
        /// <summary>枠線の太さのObservableオブジェクト</summary>
        public static readonly BindableProperty FrameThicknessProperty = BindableProperty.Create(nameof(FrameThickness), typeof(float), typeof(EditDrawer), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnLayoutChanged);
        /// <summary>区分線の太さのObservableオブジェクト</summary>
        public static readonly BindableProperty SeparatorThicknessProperty = BindableProperty.Create(nameof(SeparatorThickness), typeof(float), typeof(EditDrawer), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnLayoutChanged);
        /// <summary>線の色のObservableオブジェクト</summary>
        public static readonly BindableProperty LineColorProperty = BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(EditDrawer), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnLayoutChanged);

        /// <summary>
        /// ドローワー
        /// </summary>
        private readonly LayoutEditDrawer drawer_;

        /// <summary>
        /// 画面分割レイアウトを取得or設定する
        /// </summary>
        public PbyPPinPLayout Layout
        {
            get => (PbyPPinPLayout)GetValue(LayoutProperty);
            set => SetValue(LayoutProperty, value);
        }

        /// <summary>
        /// 枠線の太さを取得or設定する
        /// </summary>
        public float FrameThickness
        {
            get => (float)GetValue(FrameThicknessProperty);
            set => SetValue(FrameThicknessProperty, value);
        }

        /// <summary>
        /// 区分線の太さを取得or設定する
        /// </summary>
        public float SeparatorThickness
        {
            get => (float)GetValue(SeparatorThicknessProperty);
            set => SetValue(SeparatorThicknessProperty, value);
        }

        /// <summary>
        /// 線の色を取得or設定する
        /// </summary>
        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EditDrawer()
        {
            drawer_ = new();
            // The view renders through drawer_, so drawer_ must hold the current values before
            // each redraw.
            Drawable = drawer_;
            // Input passes through to the views underneath, so the overlay does not block editing.
            InputTransparent = true;

            // Layout still holds its default null here, so Draw paints nothing until a bound value
            // arrives through OnLayoutChanged.
            drawer_.SetLayout(Layout, FrameThickness,  SeparatorThickness,  LineColor);
            Invalidate();

        }

        /// <summary>
        /// 画面分割レイアウトが変わったとき
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private static void OnLayoutChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as EditDrawer)?.UpdateIcon();
        }


        /// <summary>
        /// アイコンを更新する
        /// </summary>
        private void UpdateIcon()
        {
            // Thickness and colour are copied only here, which runs whenever the layout, a
            // thickness or the colour changes.
            drawer_.SetLayout(Layout,  FrameThickness, SeparatorThickness, LineColor);
            // SetLayout only stores values, so this call is what makes the new values appear.
            Invalidate();
        }
    }

    /// <summary>
    /// 編集区分線を描画するドローワー
    /// </summary>
    internal class LayoutEditDrawer : IDrawable
    {
        /// <summary>整形式の画面分割レイアウト</summary>
        private PbyPPinPLayout Layout = null;

        /// <summary>枠線の太さ</summary>
        private float FrameThickness = 0;

        /// <summary>区分線の太さ</summary>
        private float SeparatorThickness = 0f;

        /// <summary>線の色</summary>
        private Color LineColor;

        /// <summary>
        /// 描画に必要な情報を設定する
        /// </summary>
        /// <param name="layout">画面分割レイアウト</param>
        /// <param name="frameThickness">枠線の太さ</param>
        /// <param name="separatorThickness">区分線の太さ</param>
        /// <param name="lineColor">線の色</param>
        public void SetLayout(PbyPPinPLayout layout, float frameThickness, float separatorThickness, Color lineColor)
        {
            // These fields are read only by Draw, and storing them does not trigger a redraw by
            // itself.
            this.Layout = layout;
            FrameThickness = frameThickness;
            SeparatorThickness = separatorThickness;
            LineColor = lineColor;
        }

        /// <summary>
        /// 描画コードを記述する
        /// </summary>
        /// <param name="canvas">アイコン描画可能な描画対象</param>
        /// <param name="dirtyRect">無効領域</param>
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // With no layout, neither the separators nor the frame are drawn.
            if (Layout != null)
            {
                canvas.StrokeColor = LineColor;
                canvas.StrokeSize = SeparatorThickness;
                // With antialiasing off, lines are drawn without blended edge pixels.
                canvas.Antialias = false;
                // Regions are computed in whole pixels, so fractional sizes are truncated, for
                // example a width of 300.7 becomes 300.
                Layout.GetEditRegions(new System.Drawing.Rectangle(0, 0, (int)dirtyRect.Width, (int)dirtyRect.Height)).ForEach(
                    x => canvas.DrawRectangle(x.X, x.Y, x.Width, x.Height));

                // The frame is painted after the separators, so it covers any separator lines
                // along the edge.
                PathF framePath = new();
                framePath.AppendRectangle(0, 0, dirtyRect.Width, dirtyRect.Height, false);
                // For a 200x100 area with thickness 5, the outer rectangle is 0,0,200,100 and the
                // inner one is 5,5,190,90. EvenOdd fills only points inside exactly one of them,
                // which leaves a 5-pixel band.
                framePath.AppendRectangle(FrameThickness, FrameThickness,
                    dirtyRect.Width - FrameThickness * 2, dirtyRect.Height - FrameThickness * 2, false);
                canvas.FillColor = LineColor;
                canvas.StrokeSize = 0;
                canvas.FillPath(framePath, WindingMode.EvenOdd);
            }
        }
    }
}
