/*
 * Application activation policies backed by long, numbered 0 to 2.
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// アプリケーションのアクティベーションポリシー
/// </summary>
internal enum NSApplicationActivationPolicy : long
{
    Regular = 0,
    Accessory = 1,
    Prohibited = 2
}
