/*
 * Window ordering modes; the long backing allows Below's negative value.
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// ウィンドウの重なり順の指定
/// </summary>
internal enum NSWindowOrderingMode : long
{
    NSWindowOut = 0,
    NSWindowAbove = 1,
    NSWindowBelow = -1
}
