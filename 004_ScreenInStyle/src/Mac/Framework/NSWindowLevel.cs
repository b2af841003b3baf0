/*
 * Window levels backed by long; StatusWindowLevel (25) sits above NormalWindowLevel (0).
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// ウィンドウの表示レベル
/// </summary>
internal enum NSWindowLevel : long
{
    NormalWindowLevel = 0,
    StatusWindowLevel = 25
}
