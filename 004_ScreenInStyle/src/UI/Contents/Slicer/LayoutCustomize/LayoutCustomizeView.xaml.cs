namespace ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;

using ScreenInStyle.Slicer.Layout;

public partial class LayoutCustomizeView : ContentView
{
    private readonly ILayout base_layout_;
    private readonly ICustomizeState state_;

    public LayoutCustomizeView(ILayout base_layout)
    {
        InitializeComponent();
        base_layout_ = base_layout;
        if (base_layout_ == null)
        {
            base_layout_ = new GridLayout();
        }

        if (base_layout_ is GridLayout grid_layout)
        {
            var state = new GridCustomizeState(grid_layout);
            state.StateChanged += OnStateChanged;
            EditorView.Drawable = new GridEditorDrawer(state);
            state_ = state;
        }
        else
        {
            throw new ArgumentException("Not supported layout data.", "base_layout");
        }
    }

    // Functions

    public ILayout GetLayout()
    {
        return state_.ToLayout();
    }

    // Override functions

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (state_ != null)
            state_.EditAreaSize = new Microsoft.Maui.Graphics.Size(width, height);
    }

    // Internal functions
    private void Redraw()
    {
        this.Dispatcher.Dispatch(() =>
        {
            EditorView?.Invalidate();
        });
    }

    private void OnStateChanged(object sender, EventArgs e)
    {
        Redraw();
        SetPointerCursorType(state_.CurrentCursorType);
    }

    // Touch events

    private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        if (e.StatusType == GestureStatus.Started)
        {
            state_.OnDragStarted();
        }
        else if (e.StatusType == GestureStatus.Running)
        {
            state_.OnDragUpdated(new Point(e.TotalX, e.TotalY));
        }
        else if (e.StatusType == GestureStatus.Completed)
        {
            state_.OnDragCompleted();
        }
    }

    private void TapGestureRecognizer_Tapped_Primary(object sender, TappedEventArgs e)
    {
        state_.OnMouseClicked();
    }

    private void TapGestureRecognizer_Tapped_Secondary(object sender, TappedEventArgs e)
    {
        state_.OnMouseSecondaryClicked();
    }

    // Pointer events

    private void PointerGestureRecognizer_PointerMoved(object sender, PointerEventArgs e)
    {
        var position = e.GetPosition(EditorView);
        if (position != null)
        {
            state_.OnPointerMoved((Point)position);
        }
    }

    private void PointerGestureRecognizer_PointerPressed(object sender, PointerEventArgs e)
    {
        var position = e.GetPosition(EditorView);
        if (position != null)
        {
            state_.OnPointerPressed((Point)position);
        }
    }

    private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
    {
        state_.OnPointerMoved(new Point(-1, -1));
    }

    private void SetPointerCursorType(CursorType type)
    {
#if MACCATALYST
        switch (type)
        {
            case CursorType.Normal:
                AppKit.NSCursor.ArrowCursor.Set();
                break;
            case CursorType.UpDownResizer:
                AppKit.NSCursor.ResizeUpDownCursor.Set();
                break;
            case CursorType.LeftRightResizer:
                AppKit.NSCursor.ResizeLeftRightCursor.Set();
                break;
            default:
                break;
        }
#endif
    }
}
