namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// イベントの種類
/// </summary>
public enum NSEventType : ulong
{
    /// <summary>
    /// These values are compared with native event types, so they must not be renumbered.
    /// </summary>
    LeftMouseDown = 1,
    SystemDefined = 14
}
