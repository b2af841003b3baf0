using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ScreenInStyle.Models.Common;

namespace ScreenInStyle.Models.Settings {
    /// <summary>
    /// Screen layout (Slicer): on/off, the layout chosen per monitor and the user's own layouts.
    /// ConfigurationChanged tells the running Slicer to re-read them.
    /// </summary>
    public class SlicerConfig {
        public event EventHandler ConfigurationChanged;

        private string _announced;

        public bool IsEnabled { get; set; }
        public bool IsRightClickControlEnabled { get; set; }
        public List<SlicerConfigItem> Items { get; set; } = new List<SlicerConfigItem>();
        public List<ILayout> CustomLayout { get; set; } = new List<ILayout>();

        /// <summary>
        /// With no argument, Slicer is off and both lists are empty.
        /// </summary>
        public void init(SlicerConfig config = null) {
            // A reset (no argument) is followed by the values read, so only the latter are announced,
            // and only when they differ from the values last announced.
            bool isReset = config == null;
            if (isReset) {
                config = new SlicerConfig();
            }
            this.IsEnabled = config.IsEnabled;
            this.IsRightClickControlEnabled = config.IsRightClickControlEnabled;
            this.Items = new List<SlicerConfigItem>(config.Items);
            this.CustomLayout = new List<ILayout>(config.CustomLayout);
            if (!isReset && JsonConvert.SerializeObject(this) != _announced) {
                this.NotifyChange();
            }
        }

        public void NotifyChange() {
            _announced = JsonConvert.SerializeObject(this);
            this.ConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
