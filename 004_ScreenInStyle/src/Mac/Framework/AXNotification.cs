/*
 * Holds accessibility notification names both as Core Foundation string handles and as .NET text;
 * the private constructor means only the three static instances exist.
 */
using ScreenInStyle.Common.Mac;

namespace ScreenInStyle.Mac.Framework;

public class AXNotification
{
    public static readonly AXNotification ApplicationActivated = new("AXApplicationActivated");
    public static readonly AXNotification FocusedWindowChanged = new("AXFocusedWindowChanged");
    public static readonly AXNotification WindowMoved = new("AXWindowMoved");

    private AXNotification(string notification)
    {
        handle = CF.MakeConstantCFString(notification);
        cs_string = notification;
    }

    /// <summary>
    /// Callbacks compare incoming notification names by this text, not by handle.
    /// </summary>
    public override string ToString() => cs_string;
    public static implicit operator nint(AXNotification notification) => notification.handle;

    private nint handle;
    private string cs_string;
}
