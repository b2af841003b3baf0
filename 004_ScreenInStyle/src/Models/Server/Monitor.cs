/*
 * Data holder for one monitor's identity and settings. These include connection state, usage time,
 * key lock, Auto EcoView curve points, EcoView Sense and Optimizer, color mode, picture values,
 * ambient light and USB power delivery. Nullable types let each value be absent.
 */
namespace ScreenInStyle.Models.Server
{
    public class Monitor
    {
        public string model { get; set; }

        public string serial { get; set; }

        public string manufacturer { get; set; }

        public bool? primary { get; set; }

        public bool? signalReceived { get; set; }

        public bool? usbConnected { get; set; }

        public bool? supported { get; set; }

        public int? usageTime { get; set; }

        public int? keyLock { get; set; }

        public bool? autoEcoView { get; set; }

        public int? autoEcoViewMaxPointBrightness { get; set; }

        public int? autoEcoViewMaxPointAmbientLightLevel { get; set; }

        public int? autoEcoViewMinPointBrightness { get; set; }

        public int? autoEcoViewMinPointAmbientLightLevel { get; set; }

        public int? autoEcoViewInflectionPointBrightness { get; set; }

        public int? autoEcoViewInflectionPointAmbientLight { get; set; }

        public bool? ecoViewSense { get; set; }

        public int? ecoViewSenseSensitivity { get; set; }

        public int? ecoViewSenseTime { get; set; }

        public bool? ecoViewOptimizer { get; set; }

        public int? colorMode { get; set; }

        public int? brightness { get; set; }

        public int? contrast { get; set; }

        public int? temperature { get; set; }

        public int? gamma { get; set; }

        public int? ambientLight { get; set; }

        public int? usbPowerDelivery { get; set; }

        public Monitor() => init();

        /// <summary>
        /// Run by the constructor. It leaves keyLock, ecoViewOptimizer, ecoViewSenseSensitivity,
        /// ecoViewSenseTime and the six autoEcoView point properties untouched. A new instance
        /// already has those as null, but calling init on a used instance keeps their values.
        /// </summary>
        public void init()
        {
            // model and serial start as empty strings rather than null, unlike every other
            // property.
            model = string.Empty;
            serial = string.Empty;
            manufacturer = null;
            primary = null;
            signalReceived = null;
            usbConnected = null;
            supported = null;
            usageTime = null;
            autoEcoView = null;
            ecoViewSense = null;
            colorMode = null;
            brightness = null;
            contrast = null;
            temperature = null;
            gamma = null;
            ambientLight = null;
            usbPowerDelivery = null;
        }

    }
}
