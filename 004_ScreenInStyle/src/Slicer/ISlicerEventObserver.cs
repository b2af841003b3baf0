using Point = System.Drawing.Point;

namespace ScreenInStyle.Slicer;

/// <summary>
/// Global mouse and window-drag events that the Slicer reacts to.
/// </summary>
internal interface ISlicerEventObserver
{
    event EventHandler<WindowDragStartedEventArgs>? WindowDragStarted;
    event EventHandler<WindowMovedEventArgs>? WindowMoved;
    event EventHandler<WindowDragEndedEventArgs>? WindowDragEnded;
    event EventHandler? RightMouseDown;

    void RegisterAll();
    void UnregisterAll();
    void RequestPermission();
    Point GetMousePosition();
    bool IsShiftKeyDown();
}
