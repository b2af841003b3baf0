/*
 * Window style values; Borderless is 0, meaning no style bits set.
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// ウィンドウのスタイル
/// </summary>
internal enum NSWindowStyleMask : ulong
{
    Borderless = 0,
    Titled = 1,
    Resizable = 8
}
