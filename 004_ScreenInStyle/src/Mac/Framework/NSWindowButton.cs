/*
 * Title-bar button identifiers backed by ulong; values are explicit, so 5 is simply not declared.
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// ウィンドウのタイトルバーボタン
/// </summary>
internal enum NSWindowButton : ulong
{
    CloseButton = 0,
    MiniaturizeButton = 1,
    ZoomButton = 2,
    ToolbarButton = 3,
    DocumentIconButton = 4,
    DocumentVersionsButton = 6
}
