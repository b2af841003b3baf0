/*
 * Wraps accessibility attribute names as Core Foundation string handles, so the three static
 * instances convert implicitly to nint for native attribute calls.
 */
using ScreenInStyle.Common.Mac;

namespace ScreenInStyle.Mac.Framework;

internal class AXAttributes
{
    public static readonly AXAttributes FocusedWindow = new("AXFocusedWindow");
    public static readonly AXAttributes Size = new("AXSize");
    public static readonly AXAttributes Position = new("AXPosition");

    public AXAttributes(string attribute)
    {
        Handle = CF.MakeConstantCFString(attribute);
    }

    public static implicit operator nint(AXAttributes attribute) => attribute.Handle;

    private nint Handle;
}
