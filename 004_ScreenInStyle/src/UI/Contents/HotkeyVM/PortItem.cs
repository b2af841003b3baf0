using static ZenlaLio.Emc;
using ScreenInStyle.Resources.Strings;

namespace ScreenInStyle.UI.Contents.HotkeyVM
{
    public record PortItem(uint Value, string Name);
    /// <summary>
    /// Name joins the localized screen word, a space and DisplayNumber.
    /// </summary>
    public record PortScreenItem(uint Value, string DisplayNumber)
    {
        public string Name
        {
            get
            {
                return AppStrings.screen + " " + DisplayNumber;
            }
        }
    }
    public record ColorModeItem(uint Value, string Name);
}
