/*
 * Window space-behavior flags stored as ulong; Default sets no bits.
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// ウィンドウのスペース間での振る舞い
/// </summary>
[Flags]
internal enum CollectionBehavior : ulong
{
    Default = 0,
    CanJoinAllSpaces = 1
}
