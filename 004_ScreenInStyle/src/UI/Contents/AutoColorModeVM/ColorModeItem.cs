/*
 * Pairs a fine-contrast color mode with the text shown for it.
 */
using static ZenlaLio.Emc;

namespace ScreenInStyle.UI.Contents.AutoColorModeVM
{
    public record ColorModeItem(FineContrast Mode, string DisplayText);
}
