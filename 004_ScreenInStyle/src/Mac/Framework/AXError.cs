/*
 * Accessibility API error codes: Success is 0 and every failure code is negative, between -25214
 * and -25200.
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// アクセシビリティAPIのエラーコード
/// </summary>
public enum AXError
{
    /// <summary>
    /// Values are explicit, so declaration order does not affect numeric conversion.
    /// </summary>
    ApiDisabled = -25211,
    ActionUnsupported = -25206,
    AttributeUnsupported = -25205,
    CannotComplete = -25204,
    Failure = -25200,
    IllegalArgument = -25201,
    InvalidUIElement = -25202,
    InvalidUIElementObserver = -25203,
    NoValue = -25212,
    NotEnoughPrecision = -25214,
    NotImplemented = -25208,
    NotificationAlreadyRegistered = -25209,
    NotificationNotRegistered = -25210,
    NotificationUnsupported = -25207,
    ParameterizedAttributeUnsupported = -25213,
    Success = 0
}
