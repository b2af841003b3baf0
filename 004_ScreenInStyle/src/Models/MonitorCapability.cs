using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ScreenInStyle.Models
{
    /// <summary>
    /// Immutable capability data for one product. The dictionaries are stored by reference, not
    /// copied, so changes made by the caller stay visible here.
    /// </summary>
    public class MonitorCapability
    {
        public enum MeasureType
        {
            Unknown = 0,
            Linear = 1,
            GammaCurve = 2,
        }

        public enum USBPowerDeliveryType
        { 
            Unknown = 0,
            Normal = 1,
            High = 2,
        }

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
        /// Null arguments are accepted and stored as given.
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
