/*
 * Holds twelve boolean flags named after menus, all false by default, and init either copies every
 * flag from another instance or resets them all.
 */
namespace ScreenInStyle.Models.Settings {
    public class DisabledMenusConfig {
        public bool Slicer { get; set; }
        public bool MultiMonitorSync { get; set; }
        public bool MyColorSetting { get; set; }
        public bool AutoColorMode { get; set; }
        public bool Circadian { get; set; }
        public bool Hotkey { get; set; }
        public bool PowerControl { get; set; }
        public bool ServerSetting { get; set; }
        public bool WindowsGuide { get; set; }
        public bool ColorAdjustment { get; set; }
        public bool VolumeAndEco { get; set; }
        

        public bool MousePointerTools { get; set; }

        /// <summary>
        /// With no argument, a fresh instance is used as the source, so every flag is reset to
        /// false. A property added to the class must also be added to the copy list below, or init
        /// leaves it unchanged.
        /// </summary>
        public void init(DisabledMenusConfig config = null) {
            if (config == null) {
                config = new DisabledMenusConfig();
            }

            this.Slicer = config.Slicer;
            this.MultiMonitorSync = config.MultiMonitorSync;
            this.MyColorSetting = config.MyColorSetting;
            this.AutoColorMode = config.AutoColorMode;
            this.Circadian = config.Circadian;
            this.Hotkey = config.Hotkey;
            this.PowerControl = config.PowerControl;
            this.ServerSetting = config.ServerSetting;
            this.WindowsGuide = config.WindowsGuide;
            this.ColorAdjustment = config.ColorAdjustment;
            this.VolumeAndEco = config.VolumeAndEco;
            this.MousePointerTools = config.MousePointerTools;
        }
    }
}
