/*
 * Draws a dimmed backdrop with a translucent circular marker using Windows.UI.Composition visuals
 * hosted inside a WPF element, and fades both in and out. CreateCompositionHostControl builds or
 * rebuilds the visual tree (container, then layer, then backdrop with the marker above it); it
 * runs on the first Loaded and can be called again to replace the host. SetMarkerPosition sizes
 * the backdrop in physical pixels from the tracked DPI and moves the marker's center to the given
 * point. OnShown and OnHidding run opacity animations and complete once their duration has passed.
 * Those members use `!`, so they need the tree built first.
 */
using ScreenInStyle.Views.Common;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Windows.UI;
using Windows.UI.Composition;
using Color = Windows.UI.Color;
using ContainerVisual = Windows.UI.Composition.ContainerVisual;

namespace ScreenInStyle.Views.MousePointerUtility;

/// <summary>
/// MPULocatorOverlay.xaml の相互作用ロジック
/// </summary>
[SuppressMessage("Maintainability", "CA1515", Justification = "WPFパーシャルクラス")]
public partial class MPULocatorOverlay : UserControl
{
    /// <summary>
    /// Replaced, and the previous one disposed, on every CreateCompositionHostControl call, so the
    /// visuals held below always belong to the latest host.
    /// </summary>
    private CompositionHost? compositionHost_;

    private Compositor? compositor_;
    private Windows.UI.Composition.ContainerVisual? containerVisual_;

    /// <summary>
    /// Converts ActualWidth and ActualHeight (device-independent units) to physical pixels for the
    /// backdrop size; set when the host is built and refreshed by the host's DpiChanged event.
    /// </summary>
    private DpiScale currentDpi_;

    private ShapeVisual? marker_;
    private CompositionSpriteShape? marker_splite_shape_;
    private CompositionEllipseGeometry? marker_ellipse_geometry_;

    private SpriteVisual? backdrop_;

    public MPULocatorOverlay()
    {
        InitializeComponent();

        Loaded += CompositionHostControl_Loaded;
    }

    /// <summary>
    /// Every call creates a fresh compositor tree and overwrites the visual fields, so earlier
    /// visuals are no longer updated by the other methods.
    /// </summary>
    public void CreateCompositionHostControl()
    {
        this.currentDpi_ = VisualTreeHelper.GetDpi(this);

        if (compositionHost_ != null)
        {
            compositionHost_.Dispose();
        }

        // Sized from the element's current layout size, so the host matches the layout at the
        // moment of the call.
        compositionHost_ = new CompositionHost(this.MPULocatorOverlayElement.ActualWidth, this.MPULocatorOverlayElement.ActualHeight);
        this.MPULocatorOverlayElement.Child = compositionHost_;

        this.compositor_ = compositionHost_.Compositor;
        this.containerVisual_ = compositor_.CreateContainerVisual();
        compositionHost_.Child = containerVisual_;

        compositionHost_.DpiChanged += CompositionHost_DpiChanged;

        // Backdrop is inserted first and the marker later with InsertAtTop, so the marker is drawn
        // above the dim backdrop.
        var layer = compositor_.CreateLayerVisual();
        layer.RelativeSizeAdjustment = Constants.LayerRelativeSizeAdjustment;
        containerVisual_.Children.InsertAtTop(layer);

        backdrop_ = compositor_.CreateSpriteVisual();
        backdrop_.RelativeSizeAdjustment = Constants.BackDropRelativeSizeAdjustment;
        backdrop_.Brush = compositor_.CreateColorBrush(Constants.BackDropColor);
        layer.Children.InsertAtTop(backdrop_);

        // Radius 100 with center (100,100) fills the 200x200 shape visual exactly; anchor
        // (0.5,0.5) then puts the circle's center at the visual's Offset.
        marker_ellipse_geometry_ = compositor_.CreateEllipseGeometry();
        marker_ellipse_geometry_.Radius = Constants.MarkerEllipseRadius;
        marker_ellipse_geometry_.Center = Constants.MarkerEllipseCenter;
        marker_splite_shape_ = compositor_.CreateSpriteShape(marker_ellipse_geometry_);
        marker_splite_shape_.FillBrush = compositor_.CreateColorBrush(Constants.MarkerFillColor);
        marker_splite_shape_.StrokeBrush = compositor_.CreateColorBrush(Constants.MarkerStrokeColor);
        marker_ = compositor_.CreateShapeVisual();
        marker_.Size = Constants.MarkerSize;
        marker_.AnchorPoint = Constants.MarkerAnchorPoint;
        marker_.Shapes.Add(marker_splite_shape_);
        layer.Children.InsertAtTop(marker_);
    }

    private void CompositionHostControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Builds only on the first load; later rebuilds must be requested explicitly.
        if (compositionHost_ == null)
        {
            CreateCompositionHostControl();
        }
    }

    /// <summary>
    /// Stops any running fade first so a hide in progress does not fight this one, then animates
    /// opacity 0 to 1 over 1000 ms and returns after the same delay.
    /// </summary>
    public async Task OnShown()
    {
        backdrop_!.StopAnimation("Opacity");
        marker_!.StopAnimation("Opacity");

        var animation = this.compositor_!.CreateScalarKeyFrameAnimation();
        animation.InsertKeyFrame(0, 0);
        animation.InsertKeyFrame(1, 1);
        animation.Duration = TimeSpan.FromMilliseconds(Constants.ShowWaitTime);
        backdrop_.StartAnimation("Opacity", animation);
        marker_!.StartAnimation("Opacity", animation);

        await Task.Delay(TimeSpan.FromMilliseconds(Constants.ShowWaitTime));
    }

    /// <summary>
    /// Mirror of OnShown: opacity 1 to 0 over 500 ms, returning once the fade has had time to
    /// finish.
    /// </summary>
    public async Task OnHidding()
    {
        backdrop_!.StopAnimation("Opacity");
        marker_!.StopAnimation("Opacity");

        var animation = compositor_!.CreateScalarKeyFrameAnimation();
        animation.InsertKeyFrame(0.0f, 1.0f);
        animation.InsertKeyFrame(1.0f, 0.0f);
        animation.Duration = TimeSpan.FromMilliseconds(Constants.HideWaitTime);
        backdrop_.StartAnimation("Opacity", animation);
        marker_!.StartAnimation("Opacity", animation);

        await Task.Delay(TimeSpan.FromMilliseconds(Constants.HideWaitTime));
    }

    private void CompositionHost_DpiChanged(object sender, DpiChangedEventArgs e)
    {
        this.currentDpi_ = e.NewDpi;
    }

    /// <summary>
    /// Does nothing until the visuals exist. Example: ActualWidth 1920 at DpiScaleX 1.5 gives a
    /// backdrop width of 2880. x and y are taken as physical pixels relative to the overlay.
    /// </summary>
    public void SetMarkerPosition(float x, float y)
    {
        if (backdrop_ == null || marker_ == null)
        {
            return;
        }

        backdrop_.RelativeSizeAdjustment = new Vector2(1, 1);
        backdrop_.Size = new Vector2(
            (float)((float)this.ActualWidth * currentDpi_.DpiScaleX),
            (float)((float)this.ActualHeight * currentDpi_.DpiScaleY));

        marker_.Offset = new Vector3(x, y, 0);
    }

    /// <summary>
    /// ShowWaitTime and HideWaitTime are milliseconds, used both as animation duration and as the
    /// awaited delay. Backdrop alpha 120 of 255 gives a partial dim.
    /// </summary>
    private static class Constants
    {
        public const int ShowWaitTime = 1000;
        public const int HideWaitTime = 500;
        public static readonly Vector2 LayerRelativeSizeAdjustment = new Vector2(1, 1);
        public static readonly Vector2 BackDropRelativeSizeAdjustment = new Vector2(1, 1);
        public static readonly Color BackDropColor = Color.FromArgb(120, 0, 0, 0);
        public static readonly Vector2 MarkerAnchorPoint = new Vector2(0.5f, 0.5f);
        public static readonly Vector2 MarkerEllipseRadius = new Vector2(100, 100);
        public static readonly Vector2 MarkerSize = MarkerEllipseRadius * 2;
        public static readonly Vector2 MarkerEllipseCenter = MarkerSize / 2;
        public static readonly Color MarkerFillColor = Color.FromArgb(160, 255, 255, 255);
        public static readonly Color MarkerStrokeColor = Color.FromArgb(200, 0, 120, 255);
    }
}
