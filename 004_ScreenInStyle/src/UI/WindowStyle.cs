namespace ScreenInStyle.UI;

/// <summary>
/// The window's style; GeneralWindow casts it to and from the native NSWindowStyleMask, so the values are the same bits.
/// </summary>
[Flags]
public enum WindowStyle : ulong
{
    Borderless = 0,
    Titled = 1,
}

/// <summary>
/// Where a window is placed relative to another.
/// </summary>
public enum WindowOrder
{
    Above,
    Below,
}

/// <summary>
/// The title-bar (traffic-light) buttons.
/// </summary>
public enum WindowControlButton
{
    Close,
    Minimize,
    Maximize,
}
