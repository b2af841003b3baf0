/*
 * Holds one display's identity and its last-read state, and turns that state into the status and
 * eco-feature texts the program shows. Identity comes from serial and product, and the static
 * helpers derive the same key and display name from those two strings, so code that has no Monitor
 * instance can still match entries. Most properties only store what other code writes. Only the
 * autoEcoViewSettings and ecoViewSense setters recompute autoEcoViewText and ecoViewSenseText, and
 * that recompute reads the colour mode through MonitorController under its lock. infoText is
 * worked out again on every read from the support, USB and read-success flags.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace ScreenInStyle.Models
{
    public class Monitor
    {
        private string _product;
        private string _simplifiedProduct;
        private string _serial;
        private bool _usb;
        private bool _signal;
        private IntPtr _handle;
        private bool _primary;
        private string _manufacturerId;
        private bool _evsator;
        private bool _supported;
        private List<ColorMode> _colorModes;
        private bool _supportedAutoEcoView;
        /// <summary>
        /// A supported feature whose isSucceeded flag is false makes infoText return monitorOff and
        /// leaves both eco texts empty.
        /// </summary>
        private bool _isSucceededGetAutoEcoView;
        private AutoEcoViewSettings _autoEcoViewSettings;
        private bool _supportedEcoViewSense;
        private bool _isSucceededGetEcoViewSense;
        private bool _ecoViewSense;
        /// <summary>
        /// init never touches these two fields, the three EcoViewOptimizer flags, _keyLock or
        /// _vgaDeviceName. A reused instance keeps their old values, while a new one starts with
        /// null, false or 0.
        /// </summary>
        private uint? _ecoViewSenseSensitivity;
        private uint? _ecoViewSenseTime;
        private bool _supportedEcoViewOptimizer;
        private bool _isSucceededGetEcoViewOptimizer;
        private bool _ecoViewOptimizer;
        private bool _isSucceededGetgainOfEachColorTemperature;
        private Dictionary<uint, Tuple<uint, uint, uint>> _gainOfEachColorTemperature;
        private List<Tuple<uint, uint, uint>> _gains;
        private List<Tuple<uint, uint, uint>> _gainsTemp;
        private MonitorCapability _monitorCapability;
        private Color _color;
        private uint _usageTime;
        private uint _keyLock;
        private MonitorCapability.USBPowerDeliveryType _usbPowerDelivery;
        /// <summary>
        /// Both text fields stay null until updateEcosText first runs, because init assigns neither
        /// of them.
        /// </summary>
        private string _autoEcoViewText;
        private string _ecoViewSenseText;
        private string _displayPortVersion;
        private string _vgaDeviceName;
        private bool _supportedVolumeAdjustment;
        private bool _isColorAdjustAvailable;
        private bool _isLocked;
        private bool _isPbyPPinPAvailable;

        /// <summary>
        /// The two parts are joined with no separator. For example, serial "123" and product
        /// "AB12-XY" give "123AB12", so product variants that differ only after the first dash
        /// share one key.
        /// </summary>
        public static string getKey(string serial, string product)
        {
            return serial + getSimplifiedProduct(product);
        }

        /// <summary>
        /// Keeps the text before the first dash, so "AB12-XY" gives "AB12". A product with no dash
        /// comes back unchanged, and so does one that starts with a dash such as "-XY", because
        /// index 0 fails the test. A null product throws NullReferenceException at IndexOf.
        /// </summary>
        public static string getSimplifiedProduct(string product)
        {
            string simplifiedProduct = product;
            int separatorIndex = product.IndexOf('-');
            if (0 < separatorIndex)
            {
                simplifiedProduct = product.Substring(0, separatorIndex);
            }

            return simplifiedProduct;
        }

        public static string getFormattedName(string serial, string product)
        {
            // PadLeft only ever lengthens the serial: "123" gives "AB12(00000123)", and a serial
            // of eight or more characters is kept as it is.
            return getSimplifiedProduct(product) + "(" + serial.PadLeft(8, '0') + ")";
        }

        public string product
        {
            get { return _product; }
        }

        public string simplifiedProduct
        {
            get { return _simplifiedProduct; }
        }

        public string serial
        {
            get { return _serial; }
        }

        public bool usb
        {
            get { return _usb; }
            set { _usb = value; }
        }

        public bool signal
        {
            get { return _signal; }
            set { _signal = value; }
        }

        public IntPtr handle
        {
            get { return _handle; }
            set { _handle = value; }
        }

        public bool primary
        {
            get { return _primary; }
            set { _primary = value; }
        }

        public string manufacturerId
        {
            get { return _manufacturerId; }
            set { _manufacturerId = value; }
        }

        public bool evsator
        {
            get { return _evsator; }
            set { _evsator = value; }
        }

        public bool supported
        {
            get { return _supported; }
            set { _supported = value; }
        }

        public List<ColorMode> colorModes
        {
            get { return _colorModes; }
            set { _colorModes = value; }
        }

        public bool supportedAutoEcoView
        {
            get { return _supportedAutoEcoView; }
            set { _supportedAutoEcoView = value; }
        }

        public bool isSucceededGetAutoEcoView
        {
            get { return _isSucceededGetAutoEcoView; }
            set { _isSucceededGetAutoEcoView = value; }
        }

        public AutoEcoViewSettings autoEcoViewSettings
        {
            get { return _autoEcoViewSettings; }
            // Assigning recomputes both eco texts. updateEcosText dereferences the new value when
            // AutoEcoView counts as supported, so assigning null in that state throws
            // NullReferenceException. Set the supported and isSucceeded flags first, because their
            // own setters do not refresh the texts.
            set 
            { 
                _autoEcoViewSettings = value;
                updateEcosText();
            }
        }

        public bool supportedEcoViewSense
        {
            get { return _supportedEcoViewSense; }
            set { _supportedEcoViewSense = value; }
        }

        public bool isSucceededGetEcoViewSense
        {
            get { return _isSucceededGetEcoViewSense; }
            set { _isSucceededGetEcoViewSense = value; }
        }

        public bool ecoViewSense
        {
            get { return _ecoViewSense; }
            set 
            { 
                // This setter also refreshes both texts, which may call into MonitorController and
                // wait on its lock (see getColorMode).
                _ecoViewSense = value;
                updateEcosText();
            }
        }

        public uint? ecoViewSenseSensitivity
        {
            get { return _ecoViewSenseSensitivity; }
            set { _ecoViewSenseSensitivity = value; }
        }

        public uint? ecoViewSenseTime
        {
            get { return _ecoViewSenseTime; }
            set { _ecoViewSenseTime = value; }
        }

        public bool supportedEcoViewOptimizer
        {
            get { return _supportedEcoViewOptimizer; }
            set { _supportedEcoViewOptimizer = value; }
        }

        public bool isSucceededGetEcoViewOptimizer
        {
            get { return _isSucceededGetEcoViewOptimizer; }
            set { _isSucceededGetEcoViewOptimizer = value; }
        }

        public bool ecoViewOptimizer
        {
            get { return _ecoViewOptimizer; }
            set { _ecoViewOptimizer = value; }
        }

        public bool isSucceededGetgainOfEachColorTemperature
        {
            get { return _isSucceededGetgainOfEachColorTemperature; }
            set { _isSucceededGetgainOfEachColorTemperature = value; }
        }

        public Dictionary<uint, Tuple<uint, uint, uint>> gainOfEachColorTemperature
        {
            get { return _gainOfEachColorTemperature; }
            set { _gainOfEachColorTemperature = value; }
        }

        public List<Tuple<uint, uint, uint>> gains
        {
            get { return _gains; }
            set { _gains = value; }
        }

        public List<Tuple<uint, uint, uint>> gainsTemp
        {
            get { return _gainsTemp; }
            set { _gainsTemp = value; }
        }

        public MonitorCapability monitorCapability
        {
            get { return _monitorCapability; }
            set { _monitorCapability = value; }
        }

        public Color color
        {
            get { return _color; }
        }

        public uint usageTime
        {
            get { return _usageTime; }
            set { _usageTime = value; }
        }

        public uint keyLock
        {
            get { return _keyLock; }
            set { _keyLock = value; }
        }

        public MonitorCapability.USBPowerDeliveryType usbPowerDelivery
        {
            get { return _usbPowerDelivery; }
            set { _usbPowerDelivery = value; }
        }

        public Monitor(string serial, string product)
        {
            init(serial, product);
        }

        /// <summary>
        /// Writes the fields directly, so no setter side effects run and the eco texts are not
        /// recomputed.
        /// </summary>
        public void init(string serial, string product)
        {
            _product = product;
            _simplifiedProduct = getSimplifiedProduct(product);
            _serial = serial;
            _usb = false;
            _signal = false;
            _handle = IntPtr.Zero;
            _primary = false;
            _manufacturerId = string.Empty;
            _evsator = false;
            _supported = false;
            _colorModes = new List<ColorMode>();
            _supportedAutoEcoView = false;
            _isSucceededGetAutoEcoView = false;
            _autoEcoViewSettings = new AutoEcoViewSettings();
            // isAutoEcoViewEnabled is nullable, and updateEcosText reads it with
            // GetValueOrDefault. Setting it here makes a fresh monitor start with a definite false
            // rather than null.
            _autoEcoViewSettings.isAutoEcoViewEnabled = false;
            _supportedEcoViewSense = false;
            _isSucceededGetEcoViewSense = false;
            _ecoViewSense = false;
            _isSucceededGetgainOfEachColorTemperature = false;
            _gainOfEachColorTemperature = new Dictionary<uint, Tuple<uint, uint, uint>>();
            _gains = new List<Tuple<uint, uint, uint>>();
            _gainsTemp = new List<Tuple<uint, uint, uint>>();
            // No capability is known yet, so readers of monitorCapability must check it for null.
            _monitorCapability = null;
            // color has no setter, so it keeps this default value with every channel at zero.
            _color = new Color();
            _usageTime = 0;
            _usbPowerDelivery = MonitorCapability.USBPowerDeliveryType.Unknown;
            _displayPortVersion = "";
            _supportedVolumeAdjustment = false;
            _isColorAdjustAvailable = false;
            _isLocked = false;
            _isPbyPPinPAvailable = false;
            // While hasEdidName is false, identifiableName falls back to vgaDeviceName.
            hasEdidName = false;
            screenSize = Size.Empty;
            screenRotation = ScreenRotation.Unknown;
        }

        public string key
        {
            get { return getKey(_serial, _product); }
        }

        public string formattedName
        {
            // Gives the same result as getFormattedName(_serial, _product), because init derived
            // _simplifiedProduct with getSimplifiedProduct.
            get { return _simplifiedProduct + "(" + _serial.PadLeft(8, '0') + ")"; }
        }

        public string identifiableName
        {
            // Without an EDID name this returns vgaDeviceName, which is null if nothing has
            // assigned it.
            get { return hasEdidName ? formattedName : vgaDeviceName; }
        }

        public string autoEcoViewText
        {
            get { return _autoEcoViewText; }
        }

        public string ecoViewSenseText
        {
            get { return _ecoViewSenseText; }
        }

        public string displayPortVersion
        {
            get { return _displayPortVersion; }
            set { _displayPortVersion = value; }
        }

        public string vgaDeviceName
        {
            get { return _vgaDeviceName; }
            set { _vgaDeviceName = value; }
        }

        public bool supportedVolumeAdjustment
        {
            get { return _supportedVolumeAdjustment; }
            set { _supportedVolumeAdjustment = value; }
        }

        public bool isColorAdjustAvailable
        {
            get { return _isColorAdjustAvailable; }
            set { _isColorAdjustAvailable = value; }
        }

        public bool isLocked
        {
            get { return _isLocked; }
            set { _isLocked = value; }
        }

        public bool isPbyPPinPAvailable
        {
            get { return _isPbyPPinPAvailable; }
            set { _isPbyPPinPAvailable = value; }
        }

        public bool hasEdidName { get; set; }

        public Size screenSize { get; set; }

        public ScreenRotation screenRotation { get; set; }

        public ScreenOrientation screenOrientation
        {
            get 
            {
                // Unknown, and any other value, falls through to Landscape, so callers cannot tell
                // an unknown rotation from a landscape one here.
                switch (screenRotation)
                {
                    case ScreenRotation.Rotation0:
                    case ScreenRotation.Rotation180:
                        return ScreenOrientation.Landscape;
                    case ScreenRotation.Rotation90:
                    case ScreenRotation.Rotation270:
                        return ScreenOrientation.Portrait;
                    default:
                        return ScreenOrientation.Landscape;
                }
            }
        }

        public string infoText
        {
            get
            {
                // The possible outcomes are these. A supported monitor on USB gives monitorOff
                // when a supported eco feature failed to read, and an empty string otherwise. A
                // supported monitor without USB gives usbNotConnected. An unsupported monitor on
                // USB gives notSupported. An unsupported monitor without USB gives usbNotConnected
                // if evsator is set, and notSupported if it is not.
                if (_supported)
                {
                    if (_usb)
                    {
                        if (_supportedAutoEcoView && !_isSucceededGetAutoEcoView)
                        {
                            return ScreenInStyleCommon.Resources.Strings.AppStrings.monitorInfo_monitorOff;
                        }
                        if (_supportedEcoViewSense && !_isSucceededGetEcoViewSense)
                        {
                            return ScreenInStyleCommon.Resources.Strings.AppStrings.monitorInfo_monitorOff;
                        }
                    }
                    else
                    {
                        return ScreenInStyleCommon.Resources.Strings.AppStrings.monitorInfo_usbNotConnected;
                    }
                }
                else
                {
                    if (_usb)
                    {
                        return ScreenInStyleCommon.Resources.Strings.AppStrings.monitorInfo_notSupported;
                    }
                    else
                    {
                        if (_evsator)
                        {
                            return ScreenInStyleCommon.Resources.Strings.AppStrings.monitorInfo_usbNotConnected;
                        }
                        else
                        {
                            return ScreenInStyleCommon.Resources.Strings.AppStrings.monitorInfo_notSupported;
                        }
                    }
                }

                // Reached only for a supported USB monitor whose supported reads all succeeded;
                // the empty string means there is nothing to show.
                return string.Empty;
            }
        }

        public void updateEcosText()
        {
            // The AutoEcoView text is shown only when AutoEcoView was supported and read, and
            // EcoViewSense is either unsupported or was also read. The second block mirrors this
            // rule. So with both features supported and only the EcoViewSense read failing, both
            // texts become empty.
            bool autoEcoViewSupported = false;
            if (_supportedAutoEcoView && _isSucceededGetAutoEcoView)
            {
                if (_supportedEcoViewSense)
                {
                    if (_isSucceededGetEcoViewSense)
                    {
                        autoEcoViewSupported = true;
                    }
                }
                else
                {
                    autoEcoViewSupported = true;
                }
            }
            
            if (autoEcoViewSupported)
            {
                if (_autoEcoViewSettings.isAutoEcoViewEnabled.GetValueOrDefault())
                {
                    // Example: when the setting is enabled and the colour mode is 8 or 9, the text
                    // is Off. Any other mode gives On, and so does null when the mode could not be
                    // read, because a null uint? never equals 8 or 9.
                    uint? colorMode = getColorMode(this);
                    _autoEcoViewText = colorMode == 8 || colorMode == 9 ? ScreenInStyleCommon.Resources.Strings.AppStrings.off : ScreenInStyleCommon.Resources.Strings.AppStrings.on;
                }
                else
                {
                    _autoEcoViewText = ScreenInStyleCommon.Resources.Strings.AppStrings.off;
                }
            }
            else
            {
                _autoEcoViewText = string.Empty;
            }

            bool ecoViewSenseSupported = false;
            if (_supportedEcoViewSense && _isSucceededGetEcoViewSense)
            {
                if (_supportedAutoEcoView)
                {
                    if (_isSucceededGetAutoEcoView)
                    {
                        ecoViewSenseSupported = true;
                    }
                }
                else
                {
                    ecoViewSenseSupported = true;
                }
            }

            if (ecoViewSenseSupported)
            {
                if (_ecoViewSense)
                {
                    _ecoViewSenseText = ScreenInStyleCommon.Resources.Strings.AppStrings.on;
                }
                else
                {
                    _ecoViewSenseText = ScreenInStyleCommon.Resources.Strings.AppStrings.off;
                }
            }
            else
            {
                _ecoViewSenseText = string.Empty;
            }
        }

        /// <summary>
        /// Holds monitorController.lockObject so that this read does not interleave with other
        /// holders of that lock. C# lock is re-entrant, so a caller that already holds the lock on
        /// the same thread does not deadlock. The "lock" and "unlock" debug lines bracket the
        /// locked section.
        /// </summary>
        private uint? getColorMode(Monitor monitor)
        {
            uint? colorMode = null;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                colorMode = App.appController.monitorController.getColorMode(monitor.serial, monitor.product);
            }
            App.appController.logController.logger.Debug("unlock");
            return colorMode;
        }
    }
}
