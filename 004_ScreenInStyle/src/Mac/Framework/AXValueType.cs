/*
 * Accessibility value kinds backed by uint; Illegal is 0.
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// アクセシビリティAPIの値の種類
/// </summary>
public enum AXValueType : uint
{
    CGPoint = 1,
    CGSize = 2,
    CGRect = 3,
    CGRange = 4,
    AXError = 5,
    Illegal = 0
}
