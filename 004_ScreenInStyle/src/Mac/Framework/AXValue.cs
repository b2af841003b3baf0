namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// An AXValueRef (a CFType that wraps a CGPoint, CGSize, ...).
/// </summary>
internal readonly record struct AXValue(nint Handle)
{
    public static explicit operator nint(AXValue value) => value.Handle;
}
