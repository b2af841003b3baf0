using System.Collections.Generic;

namespace ScreenInStyle.Models.Settings {
    public class CircadianConfig {
        public bool circadianEnabled { get; set; }

        /// <summary>
        /// "HH:mm": the time of day at which the lowest and the highest colour temperature is reached.
        /// </summary>
        public string minTime { get; set; }
        public string maxTime { get; set; }
        public uint minColorTemperature { get; set; }
        public uint maxColorTemperature { get; set; }

        /// <summary>
        /// Index of the time of day shown by the preview.
        /// </summary>
        public uint previewTimeId { get; set; }

        /// <summary>
        /// The colour temperatures the page offers.
        /// </summary>
        public List<uint> colorTemperatures { get; set; }

        public CircadianConfig() {
            this.init();
        }

        public CircadianConfig(CircadianConfig setting) {
            this.init(setting);
        }

        public void init() {
            this.circadianEnabled = false;
            this.minTime = "20:00";
            this.maxTime = "12:00";
            this.minColorTemperature = 4000;
            this.maxColorTemperature = 6500;
            this.previewTimeId = 0;
            this.colorTemperatures = new List<uint>();
            for (uint temperature = 4000; temperature <= 10000; temperature += 500) {
                this.colorTemperatures.Add(temperature);
            }
        }

        public void init(CircadianConfig setting) {
            this.circadianEnabled = setting.circadianEnabled;
            this.minTime = setting.minTime;
            this.maxTime = setting.maxTime;
            this.minColorTemperature = setting.minColorTemperature;
            this.maxColorTemperature = setting.maxColorTemperature;
            this.previewTimeId = setting.previewTimeId;
            this.colorTemperatures = new List<uint>(setting.colorTemperatures);
        }

        public CircadianConfig getCopy() {
            return new CircadianConfig(this);
        }
    }
}
