namespace ScreenInStyle.Models.Settings {
    /// <summary>
    /// The custom colour taken from one monitor (serial, product) and applied to the others.
    /// The picture values are null until a custom colour has been saved.
    /// </summary>
    public class MyColorSettingConfig {
        public bool isEnabled { get; set; }
        public bool isAutoApply { get; set; }
        public string serial { get; set; }
        public string product { get; set; }
        public uint? usbPowerDelivery { get; set; }
        public uint? colorMode { get; set; }
        public uint? brightness { get; set; }
        public double? contrast { get; set; }
        public uint? colorTemperature { get; set; }
        public double? gamma { get; set; }
        public uint? rGain { get; set; }
        public uint? gGain { get; set; }
        public uint? bGain { get; set; }
        public double? rMeasuredCandela { get; set; }
        public double? gMeasuredCandela { get; set; }
        public double? bMeasuredCandela { get; set; }
        public uint? maxGain { get; set; }
        public uint? maxBrightness { get; set; }
        public AutoEcoViewSettings autoEcoViewSettings { get; set; }

        public MyColorSettingConfig() {
            this.init();
        }

        public MyColorSettingConfig(MyColorSettingConfig setting) {
            this.init(setting);
        }

        public void init() {
            this.isEnabled = false;
            this.isAutoApply = false;
            this.serial = null;
            this.product = null;
            this.usbPowerDelivery = null;
            this.colorMode = null;
            this.brightness = null;
            this.contrast = null;
            this.colorTemperature = null;
            this.gamma = null;
            this.rGain = null;
            this.gGain = null;
            this.bGain = null;
            this.rMeasuredCandela = null;
            this.gMeasuredCandela = null;
            this.bMeasuredCandela = null;
            this.maxGain = null;
            this.maxBrightness = null;
            this.autoEcoViewSettings = null;
        }

        public void init(MyColorSettingConfig setting) {
            this.isEnabled = setting.isEnabled;
            this.isAutoApply = setting.isAutoApply;
            this.serial = setting.serial;
            this.product = setting.product;
            this.usbPowerDelivery = setting.usbPowerDelivery;
            this.colorMode = setting.colorMode;
            this.brightness = setting.brightness;
            this.contrast = setting.contrast;
            this.colorTemperature = setting.colorTemperature;
            this.gamma = setting.gamma;
            this.rGain = setting.rGain;
            this.gGain = setting.gGain;
            this.bGain = setting.bGain;
            this.rMeasuredCandela = setting.rMeasuredCandela;
            this.gMeasuredCandela = setting.gMeasuredCandela;
            this.bMeasuredCandela = setting.bMeasuredCandela;
            this.maxGain = setting.maxGain;
            this.maxBrightness = setting.maxBrightness;
            this.autoEcoViewSettings = setting.autoEcoViewSettings;
        }

        public MyColorSettingConfig getCopy() {
            return new MyColorSettingConfig(this);
        }
    }
}
