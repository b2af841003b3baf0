/*
 * Carries per-product capability data: six fields that only init writes, exposed through get-only
 * properties. Because init is public, a holder can replace all six values at once. The nested
 * enums name the numeric codes for measurement type, USB power delivery, colour mode and input
 * port.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ScreenInStyle.Models
{
    public class MonitorCapability
    {
        /// <summary>
        /// Gray and RGB share their values with GammaCurve and Linear, so each pair compares equal,
        /// and a switch cannot list both names of a pair as separate cases.
        /// </summary>
        public enum MeasureType
        {
            Unknown = 0,
            Linear = 1,
            GammaCurve = 2,
            // Measured on the monitor: a curved brightness curve is measured as gray, a linear one per RGB channel.
            Gray = GammaCurve,
            RGB = Linear,
        }

        public enum USBPowerDeliveryType
        { 
            Unknown = 0,
            Normal = 1,
            High = 2,
            PullDown = 3,
            /// <summary>
            /// Unsupported equals Unknown (0), so a stored 0 cannot show which of the two was
            /// meant. Monitor.init starts every monitor at Unknown.
            /// </summary>
            Unsupported = Unknown,
        }

        /// <summary>
        /// A monitor's colour mode as MonitorController.getColorMode reads it (the library's
        /// fine-contrast numbers).
        /// </summary>
        public enum ColorModeType : uint
        {
            /// <summary>
            /// The values are sparse, so casting any other uint still yields a ColorModeType value,
            /// just one with no name. Monitor.updateEcosText compares raw numbers rather than these
            /// names.
            /// </summary>
            Text = 0,
            Photo = 1,
            Theatre = 2,
            Standard = 3,
            DICOM = 8,
            Game = 17,
            Custom01 = 22,
            Custom02 = 23,
            Cinema = 33,
            Paper = 34,
        }

        /// <summary>
        /// Input-port ids: the MCCS input source values (VCP 60h).
        /// </summary>
        public enum InputPort : uint
        {
            /// <summary>
            /// The values between 0x05 and 0x0E have no names here, yet a cast from such a uint
            /// still compiles.
            /// </summary>
            DSub1 = 0x01,
            DSub2 = 0x02,
            DVI1 = 0x03,
            DVI2 = 0x04,
            DisplayPort1 = 0x0F,
            DisplayPort2 = 0x10,
            HDMI1 = 0x11,
            HDMI2 = 0x12,
        }

        /// <summary>
        /// The dictionaries are kept as the references passed in, so later changes the caller makes
        /// to them show through these properties.
        /// </summary>
        private string _product;
        private Dictionary<string, double> _maxLuminanceDuty;
        private MeasureType _measureType;
        private Dictionary<string, Dictionary<uint, double>> _fGammaXs;
        private Dictionary<uint, string> _inputPorts;
        private Dictionary<uint, string> _inputPortScreens;

        public string product
        {
            get { return _product; }
        }

        public Dictionary<string, double> maxLuminanceDuty
        {
            get { return _maxLuminanceDuty; }
        }

        public MeasureType measureType
        {
            get { return _measureType; }
        }

        public Dictionary<string, Dictionary<uint, double>> fGammaXs
        {
            get { return _fGammaXs; }
        }

        public Dictionary<uint, string> inputPorts
        {
            get { return _inputPorts; }
        }

        public Dictionary<uint, string> inputPortScreens
        {
            get { return _inputPortScreens; }
        }

        public MonitorCapability(string product, Dictionary<string, double> maxLuminanceDuty, MeasureType measureType, Dictionary<string, Dictionary<uint, double>> fGammaXs, Dictionary<uint, string> inputPorts, Dictionary<uint, string> inputPortScreens)
        {
            init(product, maxLuminanceDuty, measureType, fGammaXs, inputPorts, inputPortScreens);
        }

        /// <summary>
        /// There are no null checks: any argument may be null and is handed back as null.
        /// </summary>
        public void init(string product, Dictionary<string, double> maxLuminanceDuty, MeasureType measureType, Dictionary<string, Dictionary<uint, double>> fGammaXs, Dictionary<uint, string> inputPorts, Dictionary<uint, string> inputPortScreens)
        {
            _product = product;
            _maxLuminanceDuty = maxLuminanceDuty;
            _measureType = measureType;
            _fGammaXs = fGammaXs;
            _inputPorts = inputPorts;
            _inputPortScreens = inputPortScreens;
        }
    }
}
