/*
 * Stores a wait time of 600 by default, and HotkeyDelayJson binds it to hotkeywait.json under the
 * machine-wide application data folder.
 */
using System;
namespace ScreenInStyle.Models.Settings {
    public class HotkeyDelay {
        public int WaitTime { get; set; } = 600;
    }

    public class HotkeyDelayJson : JsonSetting<HotkeyDelay> {
        public HotkeyDelayJson() {
            FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/EVSATOR/Screen InStyle/hotkeywait.json";
        }
    }
}
