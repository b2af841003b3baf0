/*
 * Switches a monitor to a fixed fine-contrast color mode when a hotkey fires, hiding any OSD
 * first. The options argument is not used.
 */
using ScreenInStyle.MonitorManagement;

using ScreenInStyleCommon;

namespace ScreenInStyle.Hotkey
{
    internal record HotkeyActionColorMode(ZenlaLio.Emc.FineContrast Mode) : IHotkeyAction
    {
        public void RunAction(IEvsatorMonitor monitor)
        {
            RunAction(monitor, HotkeyOptions.Default);
        }

        public void RunAction(IEvsatorMonitor monitor, HotkeyOptions options)
        {
            monitor.HideOSD();
            monitor.FineContrast = Mode;
        }
    }
}
