namespace ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;

using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Slicer.Layout;

/// <summary>
/// Mouse cursor shown over the layout editor.
/// </summary>
public enum CursorType
{
    Normal,
    LeftRightResizer,
    UpDownResizer,
}

/// <summary>
/// Direction of a separator line between two areas.
/// </summary>
public enum SeparatorOrientation
{
    Horizontal,
    Vertical,
}

/// <summary>
/// Editing state of a layout in the customize view.
/// </summary>
public interface ICustomizeState
{
    CursorType CurrentCursorType { get; }

    Microsoft.Maui.Graphics.Size EditAreaSize { get; set; }

    ILayout ToLayout();

    void OnPointerMoved(Point position);

    void OnPointerPressed(Point position);

    void OnDragStarted();

    void OnDragUpdated(Point delta);

    void OnDragCompleted();

    void OnMouseClicked();

    void OnMouseSecondaryClicked();
}

/// <summary>
/// Opens the layout customize windows; Done gives the edited layout, or null when canceled.
/// </summary>
public interface ILayoutCustomizer
{
    event EventHandler<ILayout?>? Done;

    void OpenCustomizer(Screen target_screen, ILayout base_layout);

    void CloseCustomizer();
}
