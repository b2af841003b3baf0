/*
 * Event mask flags, each a distinct power of two, combinable with |.
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// 監視するイベントのマスク
/// </summary>
[Flags]
public enum NSEventMask : ulong
{
    LeftMouseDown = 2,
    LeftMouseDragged = 64,
    LeftMouseUp = 4,
    RightMouseDown = 8,
    RightMouseUp = 16,
    FlagsChanged = 4096
}
