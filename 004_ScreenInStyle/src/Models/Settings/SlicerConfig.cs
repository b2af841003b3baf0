using System;
using System.Collections.Generic;
using ScreenInStyle.Models.Common;

namespace ScreenInStyle.Models.Settings {
    /// <summary>
    /// Screen layout (Slicer): on/off, the layout chosen per monitor and the user's own layouts.
    /// ConfigurationChanged tells the running Slicer to re-read them.
    /// </summary>
    public class SlicerConfig {
        public event EventHandler ConfigurationChanged;

        public bool IsEnabled { get; set; }
        public bool IsRightClickControlEnabled { get; set; }
        public List<SlicerConfigItem> Items { get; set; } = new List<SlicerConfigItem>();
        public List<ILayout> CustomLayout { get; set; } = new List<ILayout>();

        /// <summary>
        /// With no argument, Slicer is off and both lists are empty.
        /// </summary>
        public void init(SlicerConfig config = null) {
            // A reset (no argument) is followed by the values read, so only the latter are announced.
            bool isReset = config == null;
            if (isReset) {
                config = new SlicerConfig();
            }
            this.IsEnabled = config.IsEnabled;
            this.IsRightClickControlEnabled = config.IsRightClickControlEnabled;
            this.Items = new List<SlicerConfigItem>(config.Items);
            this.CustomLayout = new List<ILayout>(config.CustomLayout);
            if (!isReset) {
                this.NotifyChange();
            }
        }

        public void NotifyChange() {
            this.ConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
