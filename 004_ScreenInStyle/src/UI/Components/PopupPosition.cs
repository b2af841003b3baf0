namespace ScreenInStyle.UI.Components;

/// <summary>
/// Where a <see cref="Popup"/> opens: at the mouse pointer, kept inside its screen.
/// </summary>
public enum PopupPosition
{
    MousePointer,
}
