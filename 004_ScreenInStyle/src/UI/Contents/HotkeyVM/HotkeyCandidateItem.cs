/*
 * Wraps a hotkey so that lists can display it through its ToString text.
 */
using ScreenInStyle.Hotkey;

namespace ScreenInStyle.UI.Contents.HotkeyVM
{
    public record HotkeyCandidateItem(Hotkey.Hotkey Hotkey)
    {
        public string DisplayText => Hotkey.ToString();
    }
}
