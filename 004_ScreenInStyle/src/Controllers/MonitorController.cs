/*
 * Tracks the monitors attached to the machine and wraps the native control library that reads and
 * changes their settings. Detection rebuilds a dictionary keyed by serial and product in three
 * steps: USB/HID enumeration supplies handles, color modes and feature support, EDID screen data
 * adds signal, primary and geometry details, and a capability list marks which entries count as
 * supported. A background thread sleeps 500 ms per pass. On each pass it runs a detection when one
 * is pending and the settings window allows it, rereads parameters every 30 minutes, and then
 * calls the doWork step of several other application controllers. Requests are queued under one
 * small lock, while detection, periodic rereads and HID report callbacks share lockObject. The
 * constructor calls init, and start must run before anything is detected; findMonitors stops HID
 * reports before it releases and clears, and restarts them only once the dictionary is rebuilt.
 */
using Newtonsoft.Json;
using ScreenInStyle.Libs.Libemc;
using ScreenInStyle.Libs.Libutil;
using ScreenInStyle.Models;
using ScreenInStyle.Properties;
using ScreenInStyleCommon.MonitorManagement;
using ScreenInStyleCommon.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using EmErrorMethods = ScreenInStyle.Libs.Emerror.NativeMethods;
using MctrlMethods = ScreenInStyle.Libs.Libmctrl.NativeMethods;
using Monitor = ScreenInStyle.Models.Monitor;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// Public methods take no lock of their own and call the native library directly with the
    /// serial and product they are given. The worker thread holds _lockObject around detection and
    /// periodic rereads, and ShowAndHideSpecialInformationForMonitors and the HID report callback
    /// take the same lock.
    /// </summary>
    public class MonitorController
    {
        /// <summary>
        /// Kinds of detection request, each used as a key in _reports; All is the only member, so
        /// every request leads to a full rescan.
        /// </summary>
        public enum ReportType
        {
            All,
        }

        /// <summary>
        /// Product that getGamma and setGamma treat specially; it is compared with the output of
        /// Monitor.getSimplifiedProduct, not with the raw product string.
        /// </summary>
        private const string EV3851X_PRODUCT = "EV3851X";
        /// <summary>
        /// Gamma that TryGetFixedGamma reports for that product while it is in the Dci color mode,
        /// in place of a value read from the monitor.
        /// </summary>
        private const double EV3851X_DCI_P3_GAMMA = 2.6;

        /// <summary>
        /// Maps an application ColorMode.ModeId value to the native fine-contrast enum. Any ID
        /// without a case stays EMC_FC_UNDEFINED, which changeMonitorsColorMode checks before
        /// touching any monitor. Example: ModeId.Movie gives EMC_FC_MOVIE, while an ID outside the
        /// ten cases returns the numeric value of EMC_FC_UNDEFINED.
        /// </summary>
        public static uint convertColorModeToEmc(uint src)
        {
            NativeMethods.EmCtrlFineContrast dst = NativeMethods.EmCtrlFineContrast.EMC_FC_UNDEFINED;

            switch (src)
            {
                case (int)ColorMode.ModeId.Custom1:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_USER1;
                    break;
                case (int)ColorMode.ModeId.Custom2:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_USER2;
                    break;
                case (int)ColorMode.ModeId.EcoView:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_ECO;
                    break;
                case (int)ColorMode.ModeId.FineContrastSrgb:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_SRGB;
                    break;
                case (int)ColorMode.ModeId.PaperMode:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_PAPER;
                    break;
                case (int)ColorMode.ModeId.Movie:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_MOVIE;
                    break;
                case (int)ColorMode.ModeId.DicomSim:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_DICOMCB;
                    break;
                case (int)ColorMode.ModeId.Rec709:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_REC709;
                    break;
                case (int)ColorMode.ModeId.Dci:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_DCI;
                    break;
                case (int)ColorMode.ModeId.DisplayP3:
                    dst = NativeMethods.EmCtrlFineContrast.EMC_FC_DISPLAY_P3;
                    break;
            }

            return (uint)dst;
        }

        /// <summary>
        /// Matches on the simplified product name, so any product string that
        /// Monitor.getSimplifiedProduct reduces to the constant also qualifies.
        /// </summary>
        internal static bool IsFixedGammaTargetProduct(string product)
        {
            return Monitor.getSimplifiedProduct(product) == EV3851X_PRODUCT;
        }

        /// <summary>
        /// The out value is 0.0 whenever the method returns false. A null color mode is replaced by
        /// its default value before the comparison with Dci. Example: a product that reduces to the
        /// constant, in mode Dci, gives true and a gamma of 2.6; the same product in any other mode
        /// gives false.
        /// </summary>
        internal static bool TryGetFixedGamma(string product, uint? colorModeId, out double gamma)
        {
            gamma = 0.0;

            if (IsFixedGammaTargetProduct(product) &&
                colorModeId.GetValueOrDefault() == (int)ColorMode.ModeId.Dci)
            {
                gamma = EV3851X_DCI_P3_GAMMA;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reverse of convertColorModeToEmc, turning a native fine-contrast value back into a
        /// ColorMode.ModeId; values without a case return 0.
        /// </summary>
        private static uint convertColorModeToMctrl(uint src)
        {
            uint dst = 0;

            switch (src)
            {
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_USER1:
                    dst = (int)ColorMode.ModeId.Custom1;
                    break;
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_USER2:
                    dst = (int)ColorMode.ModeId.Custom2;
                    break;
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_ECO:
                    dst = (int)ColorMode.ModeId.EcoView;
                    break;
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_SRGB:
                    dst = (int)ColorMode.ModeId.FineContrastSrgb;
                    break;
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_PAPER:
                    dst = (int)ColorMode.ModeId.PaperMode;
                    break;
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_MOVIE:
                    dst = (int)ColorMode.ModeId.Movie;
                    break;
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_DICOMCB:
                    dst = (int)ColorMode.ModeId.DicomSim;
                    break;
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_REC709:
                    dst = (int)ColorMode.ModeId.Rec709;
                    break;
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_DCI:
                    dst = (int)ColorMode.ModeId.Dci;
                    break;
                case (uint)NativeMethods.EmCtrlFineContrast.EMC_FC_DISPLAY_P3:
                    dst = (int)ColorMode.ModeId.DisplayP3;
                    break;
            }

            return dst;
        }
        /// <summary>
        /// Maps a MonitorCapability.InputPort value to the native input-port enum; unknown values
        /// give EMC_IP_UNDEFINED. setMultiWindowLayout passes each requested port through this
        /// before writing it into the unmanaged port array.
        /// </summary>
        public static uint convertInputPortToEmc(uint src)
        {
            NativeMethods.EmCtrlInputPort dst = NativeMethods.EmCtrlInputPort.EMC_IP_UNDEFINED;

            switch (src)
            {
                case (int)MonitorCapability.InputPort.DSub1:
                    dst = NativeMethods.EmCtrlInputPort.EMC_IP_DSUB1;
                    break;
                case (int)MonitorCapability.InputPort.DSub2:
                    dst = NativeMethods.EmCtrlInputPort.EMC_IP_DSUB2;
                    break;
                case (int)MonitorCapability.InputPort.DVI1:
                    dst = NativeMethods.EmCtrlInputPort.EMC_IP_DVI1;
                    break;
                case (int)MonitorCapability.InputPort.DVI2:
                    dst = NativeMethods.EmCtrlInputPort.EMC_IP_DVI2;
                    break;
                case (int)MonitorCapability.InputPort.DisplayPort1:
                    dst = NativeMethods.EmCtrlInputPort.EMC_IP_DP1;
                    break;
                case (int)MonitorCapability.InputPort.DisplayPort2:
                    dst = NativeMethods.EmCtrlInputPort.EMC_IP_DP2;
                    break;
                case (int)MonitorCapability.InputPort.HDMI1:
                    dst = NativeMethods.EmCtrlInputPort.EMC_IP_HDMI1;
                    break;
                case (int)MonitorCapability.InputPort.HDMI2:
                    dst = NativeMethods.EmCtrlInputPort.EMC_IP_HDMI2;
                    break;
            }

            return (uint)dst;
        }

        /// <summary>
        /// Converts a native port to a MonitorCapability.InputPort, which register_monitor uses as
        /// the key of its port-name dictionary. Ports without a case, EMC_IP_UNDEFINED among them,
        /// give 0.
        /// </summary>
        private static uint convertInputPortToUsb(NativeMethods.EmCtrlInputPort src)
        {
            int dst = 0;

            switch (src)
            {
                case NativeMethods.EmCtrlInputPort.EMC_IP_DSUB1:
                    dst = (int)MonitorCapability.InputPort.DSub1;
                    break;
                case NativeMethods.EmCtrlInputPort.EMC_IP_DSUB2:
                    dst = (int)MonitorCapability.InputPort.DSub2;
                    break;
                case NativeMethods.EmCtrlInputPort.EMC_IP_DVI1:
                    dst = (int)MonitorCapability.InputPort.DVI1;
                    break;
                case NativeMethods.EmCtrlInputPort.EMC_IP_DVI2:
                    dst = (int)MonitorCapability.InputPort.DVI2;
                    break;
                case NativeMethods.EmCtrlInputPort.EMC_IP_DP1:
                    dst = (int)MonitorCapability.InputPort.DisplayPort1;
                    break;
                case NativeMethods.EmCtrlInputPort.EMC_IP_DP2:
                    dst = (int)MonitorCapability.InputPort.DisplayPort2;
                    break;
                case NativeMethods.EmCtrlInputPort.EMC_IP_HDMI1:
                    dst = (int)MonitorCapability.InputPort.HDMI1;
                    break;
                case NativeMethods.EmCtrlInputPort.EMC_IP_HDMI2:
                    dst = (int)MonitorCapability.InputPort.HDMI2;
                    break;
            }

            return (uint)dst;
        }

        /// <summary>
        /// Maps a WindowId to the native active-window enum. An unmatched ID falls back to window 1
        /// rather than to an undefined value.
        /// </summary>
        public static uint convertActiveWindowsToEmc(uint src)
        {
            NativeMethods.EmCtrlEVActiveWindow dst = NativeMethods.EmCtrlEVActiveWindow.EMC_EV_ACTIVEWINDOW_WINDOW_1;

            switch (src)
            {
                case (int)WindowId.Windows1:
                    dst = NativeMethods.EmCtrlEVActiveWindow.EMC_EV_ACTIVEWINDOW_WINDOW_1;
                    break;
                case (int)WindowId.Windows2:
                    dst = NativeMethods.EmCtrlEVActiveWindow.EMC_EV_ACTIVEWINDOW_WINDOW_2;
                    break;
                case (int)WindowId.Windows3:
                    dst = NativeMethods.EmCtrlEVActiveWindow.EMC_EV_ACTIVEWINDOW_WINDOW_3;
                    break;
                case (int)WindowId.Windows4:
                    dst = NativeMethods.EmCtrlEVActiveWindow.EMC_EV_ACTIVEWINDOW_WINDOW_4;
                    break;
            }

            return (uint)dst;
        }

        // Publicly readable variable
        public Dictionary<string, Monitor> monitors { get { return _monitors; } }
        /// <summary>
        /// EDID screens that reported no product name. findEdidMonitors fills this under a
        /// manufacturer-plus-product-code key and never merges it into monitors, so none of the
        /// list methods here return these screens.
        /// </summary>
        public Dictionary<string, Monitor> lackInfoMonitors { get { return _lackInfoMonitors; } }
        /// <summary>
        /// Becomes true when DoWork finishes its first detection and stays true afterwards; only
        /// init resets it.
        /// </summary>
        public bool completeFindingMonitors { get { return _completeFindingMonitors; } }
        /// <summary>
        /// Set by stop to end the worker loop after its current iteration; DoWork clears it when
        /// the thread begins.
        /// </summary>
        public bool requestStop { get { return _requestStop; } }
        /// <summary>
        /// Lock shared by detection, the periodic reread and the HID report callback. Each lock
        /// statement reads the field anew, so swapping it through the setter while one of those
        /// paths holds the old object leaves the two paths on different locks.
        /// </summary>
        public object lockObject { get { return _lockObject; } set { _lockObject = value; } }
        /// <summary>
        /// True from the moment a detection is requested until a run ends with no further request
        /// queued. It is read under _monitorDetectionStateLock so that it agrees with _reports.
        /// </summary>
        public bool isMonitorDetectionPendingOrRunning
        {
            get
            {
                lock (_monitorDetectionStateLock)
                {
                    return _monitorDetectionPendingOrRunning;
                }
            }
        }

        // Delegate
        public delegate void MonitorChangedDelegate(
            object sender,
            EventArgs e
        );

        // Event
        public event MonitorChangedDelegate MonitorChanged;

        // Constant
        public readonly string[] DAIZY_CHAIN_SUPPORTED_MONITORS = { "EV2457", "EV2495", "EV2795", "EV2490" };
        /// <summary>
        /// Maximum number of back-to-back re-detections that findUsbMonitors queues when fewer
        /// monitors register than the library counted.
        /// </summary>
        private readonly int RETRY_REGET_COUNT = 3;

        // Private variable
        private Dictionary<string, Monitor> _monitors;
        private Dictionary<string, Monitor> _lackInfoMonitors;
        private bool _completeFindingMonitors;
        /// <summary>
        /// Worker thread created by start; stop only drops this reference and never joins the
        /// thread.
        /// </summary>
        private Thread _monitorThread;
        private bool _requestStop;
        private object _lockObject;
        /// <summary>
        /// Suppression state shared with other code. While the firmware update wizard is active,
        /// DoWork runs detection with the settings window open only if this state is not
        /// suppressed.
        /// </summary>
        private readonly MonitorDetectionSuppressionState _monitorDetectionSuppressionState;
        /// <summary>
        /// Guards _reports and _monitorDetectionPendingOrRunning. It is separate from _lockObject
        /// and held only for a few assignments, so refreshMonitors does not wait for a running
        /// detection.
        /// </summary>
        private object _monitorDetectionStateLock;
        private bool _monitorDetectionPendingOrRunning;
        /// <summary>
        /// One pending-request slot per ReportType; a non-null Report means a detection was
        /// requested and not yet consumed. A new request only overwrites the slot, so several calls
        /// made before the worker wakes collapse into one detection.
        /// </summary>
        private Dictionary<ReportType, Report> _reports;
        /// <summary>
        /// Tick count of the last periodic parameter reread. It is 0 after init, so the first
        /// eligible loop pass rereads at once.
        /// </summary>
        private long _previousRegetDateTime;
        /// <summary>
        /// Raises dispatcherTimer_Tick 3 seconds after showSpecialInformation. The tick handler
        /// stops it, so it fires once per start.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Callback queued by showSpecialInformation; only the most recent one is kept until the
        /// timer fires.
        /// </summary>
        private Action _lambda;
        /// <summary>
        /// The delegates handed to native EmReportON are kept in fields so they stay reachable
        /// while native code may still call them; a delegate that only native code refers to can be
        /// garbage collected.
        /// </summary>
        private MctrlMethods.lpfnReportOn _onCb;
        private MctrlMethods.lpfnReportOff _offCb;
        /// <summary>
        /// Number of consecutive retries findUsbMonitors has already queued; it returns to 0 once
        /// the counts match or the limit is reached.
        /// </summary>
        private int _retryRegetCount;

        /// <summary>
        /// Constructor
        /// </summary>
        public MonitorController(MonitorDetectionSuppressionState monitorDetectionSuppressionState)
        {
            // Stored before init so the suppression state already exists when any detection can be
            // requested.
            _monitorDetectionSuppressionState = monitorDetectionSuppressionState;
            init();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~MonitorController()
        {
            // Stop HID report.
            reportOff();

            // Release USB Monitors.
            releaseUsbMonitors();
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public void init()
        {
            // Every field gets a fresh object, both locks included, so code already holding the
            // old lock objects or dictionaries keeps using those.
            _monitors = new Dictionary<string, Monitor>();
            _lackInfoMonitors = new Dictionary<string, Monitor>();
            _completeFindingMonitors = false;
            _monitorThread = null;
            _requestStop = false;
            _lockObject = new object();
            _monitorDetectionStateLock = new object();
            _monitorDetectionPendingOrRunning = false;
            _reports = new Dictionary<ReportType, Report>();
            // The All key has to exist because the dictionary indexer throws on a missing key; a
            // null value means no detection is pending.
            _reports[ReportType.All] = null;
            _previousRegetDateTime = 0;
            // A DispatcherTimer belongs to the dispatcher of the thread that creates it, so its
            // Tick, and with it the queued lambda, runs on that thread.
            _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
            _dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            _lambda = null;
            // Initial callback delegates; reportOn creates new ones each time before it registers
            // them.
            _onCb = new MctrlMethods.lpfnReportOn(CallBackReportOn);
            _offCb = new MctrlMethods.lpfnReportOff(CallBackReportOff);
            _retryRegetCount = 0;
        }

        /// <summary>
        /// Start to monitor.
        /// </summary>
        public void start()
        {
            // Passes true to the native thread-unsafe option before the worker starts; the
            // Parallel.ForEach loops in this class issue native calls from several threads at
            // once.
            allowParallel(true);

            // Queues the first full detection before the thread exists, so its first loop
            // iteration finds a pending request.
            refreshMonitors(ReportType.All);

            // Start Thread
            Thread thread = new Thread(DoWork);
            // Copies the starting thread's culture so culture-sensitive formatting on the worker
            // matches it.
            thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thread.Start();
            // Stored after Start; stop tests this field to decide whether a stop request is needed
            // at all.
            _monitorThread = thread;
        }

        /// <summary>
        /// Stop to monitor.
        /// </summary>
        public void stop()
        {
            // Only sets the flag. The loop notices it after finishing its current iteration,
            // including the sleep and every controller's doWork, and nothing waits for the thread
            // to end.
            if (_monitorThread != null)
            {
                _requestStop = true;
                _monitorThread = null;
            }
        }

        /// <summary>
        /// Invoke reload
        /// </summary>
        public void refreshMonitors(ReportType type)
        {
            // Only records the request. The worker carries out the detection on its next eligible
            // iteration, so callers see the new monitor list only after MonitorChanged fires.
            App.appController.logController.logger.Debug("Report refreshMonitors: " + type.ToString());
            requestMonitorDetection(type);
        }

        /// <summary>
        /// Get Monitor instance from serial number and product name.
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        public Monitor getMonitor(string serial, string product)
        {
            // The key comes from Monitor.getKey, so a lookup must use the same serial and product
            // strings that detection stored. EDID screens without a product live in
            // lackInfoMonitors and are never found here.
            string key = Monitor.getKey(serial, product);
            if (monitors.ContainsKey(key))
            {
                return monitors[key];
            }

            return null;
        }

        /// <summary>
        /// Get the list of Monitors.
        /// </summary>
        /// <returns></returns>
        public List<Monitor> monitorList()
        {
            // Returns a copy of the values, so the caller's list stays as it is when a later
            // detection clears and refills the dictionary.
            return new List<Monitor>(monitors.Values);
        }

        /// <summary>
        /// Get the list of supported Monitors.
        /// </summary>
        /// <returns></returns>
        public List<Monitor> supportedMonitorList()
        {
            List<Monitor> resultList = new List<Monitor>();

            foreach(Monitor monitor in monitors.Values)
            {
                // Supported here means USB-controllable and matched to a capability: in this class
                // usb is set only by findUsbMonitors and supported only by
                // attachMonitorCapability. An EDID-only screen with a capability match still fails
                // the usb test.
                if (monitor.usb && monitor.supported)
                {
                    resultList.Add(monitor);
                }
            }

            return resultList;

        }

        /// <summary>
        /// Get the list of supported daizy chain Monitors.
        /// </summary>
        /// <returns></returns>
        public List<Monitor> supportedDaizyChainMonitorList()
        {
            // Filters every tracked monitor, not only supported ones, by the exact string "1.2"
            // that findUsbMonitors writes.
            List<Monitor> resultList = new List<Monitor>();

            foreach (Monitor monitor in monitors.Values)
            {
                if (monitor.displayPortVersion == "1.2")
                {
                    resultList.Add(monitor);
                }
            }

            return resultList;

        }

        /// <summary>
        /// Get the lists of monitor supported auto eco view.
        /// </summary>
        /// <returns></returns>
        public List<Monitor> monitorSupportedAutoEcoViewList()
        {
            // Starts from supportedMonitorList and tests only the support flag read at detection
            // time; whether the current color mode allows the feature is not checked.
            List<Monitor> resultList = new List<Monitor>();

            foreach (Monitor monitor in supportedMonitorList())
            {
                if (monitor.supportedAutoEcoView)
                {
                    resultList.Add(monitor);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Get the number of monitors that auto eco view is ON.
        /// </summary>
        /// <returns></returns>
        public uint autoEcoViewOnMonitorCount()
        {
            // Counts supported monitors whose cached auto eco view flag is on. updateCurrentEcos
            // refreshes that flag, so the count reflects the last reread rather than a live read.
            uint num = 0;

            foreach (Monitor monitor in supportedMonitorList())
            {
                if (monitor.supportedAutoEcoView)
                {
                    if (monitor.autoEcoViewSettings.isAutoEcoViewEnabled == true)
                    {
                        num++;
                    }
                }
            }

            return num;
        }

        /// <summary>
        /// Get the monitor that auto eco view is ON.
        /// </summary>
        /// <returns></returns>
        public Monitor autoEcoViewOnMonitor()
        {
            // Returns the first match in the dictionary's enumeration order; when several monitors
            // have the feature on, that order decides which one comes back.
            foreach (Monitor monitor in supportedMonitorList())
            {
                if (monitor.supportedAutoEcoView)
                {
                    if (monitor.autoEcoViewSettings.isAutoEcoViewEnabled == true)
                    {
                        return monitor;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get the lists of monitor supported eco view sense.
        /// </summary>
        /// <returns></returns>
        public List<Monitor> monitorSupportedEcoViewSenseList()
        {
            // Like monitorSupportedAutoEcoViewList, this relies only on the support flag captured
            // during detection.
            List<Monitor> resultList = new List<Monitor>();

            foreach (Monitor monitor in supportedMonitorList())
            {
                if (monitor.supportedEcoViewSense)
                {
                    resultList.Add(monitor);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Get the number of monitor that ecoview sense is ON.
        /// </summary>
        /// <returns></returns>
        public uint ecoViewSenseOnMonitorCount()
        {
            // Uses the cached ecoViewSense flag, which updateCurrentEcos refreshes and forces off
            // when the current color mode lacks the feature.
            uint num = 0;

            foreach (Monitor monitor in supportedMonitorList())
            {
                if (monitor.supportedEcoViewSense)
                {
                    if (monitor.ecoViewSense)
                    {
                        num++;
                    }
                }
            }

            return num;
        }

        /// <summary>
        /// Get the monitor that ecoview sence is ON.
        /// </summary>
        /// <returns></returns>
        public Monitor ecoViewSenseOnMonitor()
        {
            // First match in the dictionary's enumeration order, from the cached flags.
            foreach (Monitor monitor in supportedMonitorList())
            {
                if (monitor.supportedEcoViewSense)
                {
                    if (monitor.ecoViewSense)
                    {
                        return monitor;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Update current ecoview senses of the monitors.
        /// </summary>
        public void updateCurrentEcos()
        {
            // Rereads the eco settings of each supported monitor and stores them on its Monitor
            // object. The color mode is read once per monitor and reused by all three sections
            // below, since each section checks whether that mode permits its feature.
            foreach (Monitor monitor in supportedMonitorList())
			{
				App.appController.logController.logger.Debug("updateCurrentEcos: " + monitor.serial + " " + monitor.product);
                // Null when the color mode can't be read; the mode-specific overrides below are
                // then skipped and the raw device value is kept.
                uint? cmId = getColorMode(monitor.serial, monitor.product);

				// Eco View
                if (monitor.supportedAutoEcoView)
                {
                    // Replaces the whole settings object, so the enabled flag set below lands on
                    // the fresh object.
                    monitor.autoEcoViewSettings = getAutoEcoViewDetailSettings(monitor.serial, monitor.product);

                    bool v = false;
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetBrightRegulator(monitor.serial, monitor.product, ref v)))
                    {
                        monitor.isSucceededGetAutoEcoView = true;
                        monitor.autoEcoViewSettings.isAutoEcoViewEnabled = v;
                        // When the current mode doesn't offer auto eco view, the stored flag
                        // follows the mode instead of the regulator: it is on only in the EcoView
                        // mode. Example: the regulator reads true but the mode is Movie, which
                        // lacks the function, so the flag becomes false.
                        if (cmId != null && !NativeMethods.EmCtrlSupportedFCFunctionExtension(monitor.serial, monitor.product, (NativeMethods.EmCtrlFineContrast)cmId, NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_AUTO_ECOVIEW))
                        {
                            if (cmId == (uint)ColorMode.ModeId.EcoView)
                            {
                                monitor.autoEcoViewSettings.isAutoEcoViewEnabled = true;
                            }
                            else
                            {
                                monitor.autoEcoViewSettings.isAutoEcoViewEnabled = false;
                            }
                        }
                    }
                    else
                    {
                        // On a failed read the feature shows as off; isSucceededGetAutoEcoView
                        // lets callers tell that apart from a real off.
                        monitor.isSucceededGetAutoEcoView = false;
                        monitor.autoEcoViewSettings.isAutoEcoViewEnabled = false;
                        App.appController.logController.logger.Debug("0");
                    }
                }

                // Eco View Sense
                if (monitor.supportedEcoViewSense)
                {
                    bool v = false;
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetEcoViewSense(monitor.serial, monitor.product, ref v)))
                    {
                        monitor.isSucceededGetEcoViewSense = true;
                        // Sensitivity and time below are only overwritten when their reads
                        // succeed, so a failed read keeps the values from the last good reread.
                        monitor.ecoViewSense = v;

                        // Only if succeeded, reflect.
                        NativeMethods.EmCtrlEcoViewSenseSensitivity sensitivity = NativeMethods.EmCtrlEcoViewSenseSensitivity.EMC_EVSENSE_SENSITIVITY_1;
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetEcoViewSenseSensitivity(monitor.serial, monitor.product, ref sensitivity)))
                        {
                            monitor.ecoViewSenseSensitivity = (uint)sensitivity;
                        }

                        // Only if succeeded, reflect.
                        NativeMethods.EmCtrlEcoViewSenseTimeIndex time = NativeMethods.EmCtrlEcoViewSenseTimeIndex.EMC_EVSENSE_TIME_5SEC;
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetEcoViewSenseTimeIndex(monitor.serial, monitor.product, ref time)))
                        {
                            monitor.ecoViewSenseTime = (uint)time;
                        }

                        // A mode without the sense extension forces the flag off even when the
                        // monitor reported it on; unlike auto eco view, there is no EcoView-mode
                        // exception.
                        if (cmId != null && !NativeMethods.EmCtrlSupportedFCFunctionExtension(monitor.serial, monitor.product, (NativeMethods.EmCtrlFineContrast)cmId, NativeMethods.EmCtrlFCFunction.EXTENSION_ECOVIEW_SENSE))
                        {
                            monitor.ecoViewSense = false;
                        }
                    }
                    else
                    {
                        monitor.isSucceededGetEcoViewSense = false;
                        monitor.ecoViewSense = false;
                        App.appController.logController.logger.Debug("1");
                    }
                }

                // Eco View Optimizer
                if (monitor.supportedEcoViewOptimizer)
                {
                    bool v = false;
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetEcoViewOptimizerEnable(monitor.serial, monitor.product, ref v)))
                    {
                        monitor.isSucceededGetEcoViewOptimizer = true;
                        monitor.ecoViewOptimizer = v;
                        // Same override as auto eco view: when the current mode lacks the
                        // optimizer function, the flag is on only in the EcoView mode.
                        if (cmId != null && !NativeMethods.EmCtrlSupportedFCFunctionExtension(monitor.serial, monitor.product, (NativeMethods.EmCtrlFineContrast)cmId, NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_ECOVIEW_OPTIMIZER2))
                        {
                            if (cmId == (uint)ColorMode.ModeId.EcoView)
                            {
                                monitor.ecoViewOptimizer = true;
                            }
                            else
                            {
                                monitor.ecoViewOptimizer = false;
                            }
                        }
                    }
                    else
                    {
                        // A failed read clears both the value and its success flag.
                        monitor.isSucceededGetEcoViewOptimizer = false;
                        monitor.ecoViewOptimizer = false;
                        App.appController.logController.logger.Debug("2");
                    }
                }
            }
		}

        /// <summary>
        /// Get auto eco view of monitor.
        /// </summary>
        public bool getAutoEcoView(string serial, string product)
        {
            // Folds failure into false, so the caller can't tell an off setting from an
            // unsupported or unreadable one; getAutoEcoViewWithStatus keeps that difference.
            Result<bool> result = getAutoEcoViewWithStatus(serial, product);
            if (!result.Success)
            {
                return false;
            }

            return result.Value;
        }

        /// <summary>
        /// Get auto eco view of monitor and whether the value was confirmed.
        /// </summary>
        public Result<bool> getAutoEcoViewWithStatus(string serial, string product)
        {
            // Fails without any native read when the bright regulator is unsupported; only a
            // failed read is logged.
            if (NativeMethods.EmCtrlSupportedBrightRegulator(serial, product))
            {
                bool v = false;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetBrightRegulator(serial, product, ref v)))
                {
                    return Result<bool>.Ok(v);
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return Result<bool>.Fail();
        }

        /// <summary>
        /// Set auto eco view of monitor.
        /// </summary>
        public bool setAutoEcoView(string serial, string product, bool value)
        {

            // Reads before writing and returns true without a write when the value already
            // matches. Returns false when unsupported, when the current value can't be read, or
            // when the write fails; no save call is made.
            if (NativeMethods.EmCtrlSupportedBrightRegulator(serial, product))
            {
                Result<bool> result = getAutoEcoViewWithStatus(serial, product);
                if (result.Success)
                {
                    if (result.Value != value)
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetBrightRegulator(serial, product, value)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsAutoEcoViewAdjustable(string serial, string product, uint colorModeId)
        {
            // colorModeId is cast straight to the native enum, so it has to be a native
            // fine-contrast value such as getColorMode returns.
            return NativeMethods.EmCtrlSupportedFCFunctionExtension(
                serial, product, (NativeMethods.EmCtrlFineContrast)colorModeId,
                NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_AUTO_ECOVIEW);
        }

        /// <summary>
        /// Set Eco View Sense of evsator monitor.
        /// </summary>
        public bool setEcoViewSense(string serial, string product, bool value)
        {
            // Writes, then saves with EMC_SAVE_ECOVIEWSENSE; true only if both calls succeed. When
            // the save fails, the set call has already gone through.
            if (NativeMethods.EmCtrlSupportedEcoViewSense(serial, product))
            {
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetEcoViewSense(serial, product, value)))
                {
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSave(serial, product, NativeMethods.EmCtrlSaveParameter.EMC_SAVE_ECOVIEWSENSE)))
                    {
                        return true;
                    }
                    else
                    {
                        App.appController.logController.logger.Error("0");
                    }
                }
                else
                {
                    App.appController.logController.logger.Error("1");
                }
            }

            return false;
        }

        /// <summary>
        /// Set Eco View Sense of evsator monitor without saving.
        /// </summary>
        public bool setEcoViewSenseWithoutSaving(string serial, string product, bool value)
        {
            // Applies the value with no save call; saveEcoViewSense issues the save separately.
            if (NativeMethods.EmCtrlSupportedEcoViewSense(serial, product))
            {
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetEcoViewSense(serial, product, value)))
                {
                    return true;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return false;
        }

        /// <summary>
        /// Save Eco View Sense of evsator monitor.
        /// </summary>
        public bool saveEcoViewSense(string serial, string product)
        {
            // Saves whatever sense value the monitor holds at that moment, through the same save
            // parameter setEcoViewSense uses.
            if (NativeMethods.EmCtrlSupportedEcoViewSense(serial, product))
            {
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSave(serial, product, NativeMethods.EmCtrlSaveParameter.EMC_SAVE_ECOVIEWSENSE)))
                {
                    return true;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return false;
        }

        /// <summary>
        /// Update current usage time of the monitors.
        /// </summary>
        public void updateCurrentUsageTime()
        {
            // Converts hours and minutes into total minutes: 12 hours 30 minutes gives 12 * 60 +
            // 30 = 750. A failed read leaves the old value, and the error log fires only when
            // usage time is unsupported.
            foreach (Monitor monitor in supportedMonitorList())
            {
                if (NativeMethods.EmCtrlSupportedUsageTime(monitor.serial, monitor.product))
                {
                    NativeMethods.EMC_USAGETIME usageTime = new NativeMethods.EMC_USAGETIME();
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetUsageTime(monitor.serial, monitor.product, ref usageTime)))
                    {
                        monitor.usageTime = (uint)(usageTime.usageHour * 60 + usageTime.usageMinute);
                    }
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }
        }

        /// <summary>
        /// Update current KeyLock of the monitors.
        /// </summary>
        public void updateCurrentKeyLock()
        {
            // Stores the raw native key-lock state as a uint; a failed read keeps the previous
            // value.
            foreach (Monitor monitor in supportedMonitorList())
            {
                if (NativeMethods.EmCtrlSupportedKeyLockSetting(monitor.serial, monitor.product))
                {
                    NativeMethods.EmCtrlKeyLockState keyLockState = NativeMethods.EmCtrlKeyLockState.EMC_KEYLOCK_OFF;
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetKeyLockState(monitor.serial, monitor.product, ref keyLockState)))
                    {
                        monitor.keyLock = (uint)keyLockState;
                    }
                    else
                    {
                        App.appController.logController.logger.Error("0");
                    }
                }
            }
        }

        /// <summary>
        /// Get whether the key lock is set.
        /// </summary>
        public bool isKeyLocked(string serial, string product)
        {
            // Any state other than EMC_KEYLOCK_OFF counts as locked. Monitors without key-lock
            // support, or whose read fails, report false, that is, unlocked.
            if (NativeMethods.EmCtrlSupportedKeyLockSetting(serial, product))
            {
                NativeMethods.EmCtrlKeyLockState keyLockState = NativeMethods.EmCtrlKeyLockState.EMC_KEYLOCK_OFF;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetKeyLockState(serial, product, ref keyLockState)))
                {
                    return keyLockState != NativeMethods.EmCtrlKeyLockState.EMC_KEYLOCK_OFF;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return false;
        }

        /// <summary>
        /// Get Multi Window PBYP/PINP options State
        /// </summary>
        public bool isPbyPPinPAvailable(string serial, string product)
        {
            // Reports only whether split display settings are supported, not whether a split
            // layout is active.
            return NativeMethods.EmCtrlSupportedSplitDisplaySettings(serial, product);
        }

        /// <summary>
        /// Fills layout with the native bitmask of layouts allowed for displayMode;
        /// setMultiWindowLayout tests a single layout bit against the same mask. On failure layout
        /// is 0 and the result is false.
        /// </summary>
        public bool getSupportedLayout(string serial, string product, uint displayMode, out uint layout)
        {
            uint allowed = 0;
            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetSupportedSplitDisplayLayout(
                serial, product, (NativeMethods.EmCtrlSplitDisplayMode)displayMode, ref allowed)))
            {
                layout = allowed;
                return true;
            }
            else
            {
                App.appController.logController.logger.Error("0");
            }
            layout = 0;
            return false;
        }

        /// <summary>
        /// Change ColorMode of all the monitors.
        /// </summary>
        public void changeMonitorsColorMode(uint mctrlId)
        {
            // mctrlId is a ColorMode.ModeId and is converted to the native value first; an ID with
            // no native counterpart makes the whole call do nothing.
            App.appController.logController.logger.Debug("mctrlId: " + mctrlId.ToString());
            NativeMethods.EmCtrlFineContrast colorModeId = (NativeMethods.EmCtrlFineContrast)convertColorModeToEmc(mctrlId);
            if (colorModeId != NativeMethods.EmCtrlFineContrast.EMC_FC_UNDEFINED)
            {
                // Each supported monitor is handled on its own thread-pool task, so a slow monitor
                // doesn't hold up the others; Parallel.ForEach returns only after all of them
                // finish.
                Parallel.ForEach(supportedMonitorList(), (monitor) =>
                {
                    App.appController.logController.logger.Debug("changeMonitorsColorMode: " + monitor.serial + " " + monitor.product);
                    // Monitors that are off or have no recognised signal, that lack the mode, or
                    // whose current mode can't be read are skipped without any log.
                    if (isPowerOnAndSignalNotUnknown(monitor.serial, monitor.product))
                    {
                        if (isSupportedColorMode(monitor.serial, monitor.product, (uint)colorModeId))
                        {
                            uint? curColorModeId = getColorMode(monitor.serial, monitor.product);
                            if (curColorModeId != null && (uint)colorModeId != curColorModeId)
                            {
                                // The on-screen display is hidden before the mode switch.
                                hideOsd(monitor.serial, monitor.product);
                                NativeMethods.EmCtrlSetFineContrast(monitor.serial, monitor.product, colorModeId);
                                App.appController.logController.logger.Debug("colorModeId: " + colorModeId.ToString());
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Get color mode of all the monitors.
        /// </summary>
        public Dictionary<string, uint> getMonitorsColorMode()
        {
            // Snapshot of native color-mode values keyed by Monitor.key, in the form
            // setMonitorsColorMode takes. Monitors that are off, have no signal or fail the read
            // are left out.
            Dictionary<string, uint> colorModes = new Dictionary<string, uint>();

            foreach (Monitor monitor in supportedMonitorList())
            {
                if (isPowerOnAndSignalNotUnknown(monitor.serial, monitor.product))
                {
                    uint? colorModeId = getColorMode(monitor.serial, monitor.product);
                    if (colorModeId != null)
                    {
                        colorModes[monitor.key] = colorModeId.Value;
                    }
                }
            }

            return colorModes;
        }

        /// <summary>
        /// Set color mode of all the monitors.
        /// </summary>
        public void setMonitorsColorMode(Dictionary<string, uint> colorModes)
        {
            // An empty map returns at once. Otherwise every supported monitor whose key is in the
            // map goes through setColorMode, which skips the write when the mode already matches
            // or is missing from that monitor's list.
            if (colorModes.Count > 0)
            {
                Parallel.ForEach(supportedMonitorList(), (monitor) =>
                {
                    if (colorModes.ContainsKey(monitor.key))
                    {
                        setColorMode(monitor.serial, monitor.product, colorModes[monitor.key]);
                    }
                });
            }
        }

        /// <summary>
        /// Get whether at least one of the monitor supports DICOM.
        /// </summary>
        public bool isSupportedDICOM()
        {
            foreach (Monitor monitor in supportedMonitorList())
            {
                if (isMonitorSupportedDICOM(monitor))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get whether a monitor supports DICOM.
        /// </summary>
        public bool isMonitorSupportedDICOM(Monitor monitor)
        {
            // Looks only at the mode list cached during detection, not at the monitor's current
            // mode.
            return monitor.colorModes.Exists(x => x.id == (uint)ColorMode.ModeId.DicomSim);
        }

        /// <summary>
        /// Get whether a monitor is in User2 mode.
        /// </summary>
        public bool isUser2(string serial, string product)
        {
            // False also when the color mode can't be read.
            uint? colorModeIdSrc = getColorMode(serial, product);
            if (!(colorModeIdSrc is null))
            {
                uint user2colorModeId = (uint)ColorMode.ModeId.Custom2;
                if (colorModeIdSrc.Value == user2colorModeId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Displays the setting information of the monitor.
        /// Return key lock state.
        /// </summary>
        public uint showSpecialInformation(string serial, string product, Action lambda)
        {
            // Shows the indicator OSD, keeps the lambda and restarts the 3 s timer. Stopping first
            // resets the interval, so with rapid calls only the last lambda runs, 3 s after the
            // last call. The returned key-lock state is what the native call reported, and
            // hideSpecialInformation takes it back. When the monitor is off or has no recognised
            // signal, 0 is returned and nothing is shown.
            if (isPowerOnAndSignalNotUnknown(serial, product))
            {
                NativeMethods.EmCtrlKeyLockState keyLockState = NativeMethods.EmCtrlKeyLockState.EMC_KEYLOCK_OFF;
                NativeMethods.EmCtrlShowIndicatorOSD(serial, product, ref keyLockState);
                _lambda = lambda;
                _dispatcherTimer.Stop();
                _dispatcherTimer.Start();
                return (uint)keyLockState;
            }
            return 0;
        }

        /// <summary>
        /// Turns off the display of setting information on the monitor.
        /// </summary>
        public void hideSpecialInformation(string serial, string product, uint keyLockState)
        {
            NativeMethods.EmCtrlHideIndicatorOSD(serial, product, (NativeMethods.EmCtrlKeyLockState)keyLockState);
        }

        /// <summary>
        /// Displays and hides indicator for multiple monitors.
        /// </summary>
        public async Task ShowAndHideSpecialInformationForMonitors(IEnumerable<Monitor> monitors)
        {
            // Runs one async task per monitor and awaits all of them, so the indicators appear at
            // about the same time and each is hidden about 3 s later. The lock is taken separately
            // for show and for hide because await can't appear inside a lock block; releasing it
            // during the delay also lets detection and callbacks proceed.
            await Task.WhenAll(
                monitors.Select(async (Monitor monitor) =>
                {
                    NativeMethods.EmCtrlKeyLockState keyLockState = NativeMethods.EmCtrlKeyLockState.EMC_KEYLOCK_OFF;
                    lock (lockObject)
                    {
                        if (isPowerOnAndSignalNotUnknown(monitor.serial, monitor.product))
                        {
                            NativeMethods.EmCtrlShowIndicatorOSD(monitor.serial, monitor.product, ref keyLockState);
                        }
                        else
                        {
                            // A monitor that is off or without a signal ends its task here and
                            // gets no hide call.
                            return;
                        }
                    }

                    await Task.Delay(TimeSpan.FromSeconds(3));

                    lock (lockObject)
                    {
                        // Passes back the key-lock state that the show call reported for this
                        // monitor.
                        NativeMethods.EmCtrlHideIndicatorOSD(monitor.serial, monitor.product, keyLockState);
                    }
                }).ToArray());
        }

        /// <summary>
        /// Turns off OSD display on the monitor.
        /// </summary>
        public bool hideOsd(string serial, string product)
        {
            // Reads the current key-lock state and hands it to the hide call, which takes that
            // state as an argument. True only when the hide succeeds; without key-lock support, or
            // when the read fails, the result is false and nothing is hidden.
            if (NativeMethods.EmCtrlSupportedKeyLockSetting(serial, product))
            {
                NativeMethods.EmCtrlKeyLockState keyLockState = NativeMethods.EmCtrlKeyLockState.EMC_KEYLOCK_OFF;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetKeyLockState(serial, product, ref keyLockState)))
                {
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlHideIndicatorOSD(serial, product, keyLockState)))
                    {
                        return true;
                    }
                    else
                    {
                        App.appController.logController.logger.Error("0");
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get power state of monitor.
        /// </summary>
        public bool isPowerOnAndSignalNotUnknown(string serial, string product)
        {
            // True only when every step succeeds: power is supported and on, and the input signal
            // mode is supported and reads as something other than EMC_ISM_UNKNOWN. Any unsupported
            // feature or failed read gives false.
            if (NativeMethods.EmCtrlSupportedPower(serial, product))
            {
                bool powerState = false;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetPower(serial, product, ref powerState)))
                {
                    // Even if power is On, it is not recognized immediately.
                    // To determine. whether a monitor is the target of control, make sure whether a video is effective or not.

                    if (powerState)
                    {
                        if (NativeMethods.EmCtrlSupportedInputSignalMode(serial, product))
                        {
                            NativeMethods.EmCtrlInputSignalMode inputSignalMode = NativeMethods.EmCtrlInputSignalMode.EMC_ISM_UNKNOWN;
                            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetInputSignalMode(serial, product, ref inputSignalMode)))
                            {
                                if (inputSignalMode != NativeMethods.EmCtrlInputSignalMode.EMC_ISM_UNKNOWN)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get power state of monitor.
        /// </summary>
        public bool isPowerOffOrSignalNotUnknown(string serial, string product)
        {
            // True when the monitor reads as off; failing that, true when its signal mode is
            // known, a test also reached when power is unsupported or unreadable. So a powered
            // monitor with a known signal also returns true, and false means the signal is unknown
            // or unreadable while power was not read as off.
            if (NativeMethods.EmCtrlSupportedPower(serial, product))
            {
                // When power is off
                // To determine, only get the status of the monitor.

                bool powerState = false;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetPower(serial, product, ref powerState)))
                {
                    if (!powerState)
                    {
                        return true;
                    }
                }
            }

            if (NativeMethods.EmCtrlSupportedInputSignalMode(serial, product))
            {
                NativeMethods.EmCtrlInputSignalMode inputSignalMode = NativeMethods.EmCtrlInputSignalMode.EMC_ISM_UNKNOWN;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetInputSignalMode(serial, product, ref inputSignalMode)))
                {
                    if (inputSignalMode != NativeMethods.EmCtrlInputSignalMode.EMC_ISM_UNKNOWN)
                    {
                        return true;
                    }
                }
            }

            // Power save may not be determined.
            return false;
        }

        /// <summary>
        /// Get power state of monitor.
        /// </summary>
        public bool isPowerOn(string serial, string product)
        {
            // isPowerOn and isPowerOff both return false when power can't be read, so they are not
            // each other's opposites.
            if (NativeMethods.EmCtrlSupportedPower(serial, product))
            {
                bool powerState = false;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetPower(serial, product, ref powerState)))
                {
                    if (powerState)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get power state of monitor.
        /// </summary>
        public bool isPowerOff(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedPower(serial, product))
            {
                bool powerState = false;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetPower(serial, product, ref powerState)))
                {
                    if (!powerState)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get power save state of monitor.
        /// </summary>
        public bool isPowerSave(string serial, string product)
        {
            // Power on with signal mode EMC_ISM_UNKNOWN. This is the opposite of
            // isPowerOnAndSignalNotUnknown only when every read succeeds; a failed read makes both
            // return false.
            if (NativeMethods.EmCtrlSupportedPower(serial, product))
            {
                bool powerState = false;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetPower(serial, product, ref powerState)))
                {
                    if (powerState)
                    {
                        if (NativeMethods.EmCtrlSupportedInputSignalMode(serial, product))
                        {
                            NativeMethods.EmCtrlInputSignalMode inputSignalMode = NativeMethods.EmCtrlInputSignalMode.EMC_ISM_UNKNOWN;
                            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetInputSignalMode(serial, product, ref inputSignalMode)))
                            {
                                if (inputSignalMode == NativeMethods.EmCtrlInputSignalMode.EMC_ISM_UNKNOWN)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Turn ON the power of monitor.
        /// </summary>
        public bool powerOn(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedPower(serial, product))
            {
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetPower(serial, product, true)))
                {
                    return true;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return false;
        }

        /// <summary>
        /// Turn OFF the power of monitor.
        /// </summary>
        public bool powerOff(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedPower(serial, product))
            {
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetPower(serial, product, false)))
                {
                    return true;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return false;
        }

        /// <summary>
        /// Gets whether the powersave state or not by EcoviewSensePowerState of the monitor.
        /// </summary>
        public bool isEcoViewSensePowerSave(string serial, string product)
        {
            // True only when the sense feature reports EMC_EVSENSE_POWERSTATE_ABSENSE. Every other
            // state, an unsupported feature or a failed read gives false.
            if (NativeMethods.EmCtrlSupportedEcoViewSensePowerState(serial, product))
            {
                // Does not really put the monitor in power save mode.
                NativeMethods.EmCtrlEcoViewSensePowerState Powerstate = NativeMethods.EmCtrlEcoViewSensePowerState.EMC_EVSENSE_POWERSTATE_RESERVED;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetEcoViewSensePowerState(serial, product, ref Powerstate)))
                {
                    if (Powerstate == NativeMethods.EmCtrlEcoViewSensePowerState.EMC_EVSENSE_POWERSTATE_ABSENSE)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Acquire the color of the Monitor.
        /// </summary>
        public uint? getColorMode(string serial, string product)
        {

            // Returns the native fine-contrast value, the same numbering stored as ColorMode.id
            // during detection. Null when fine contrast is unsupported or the read fails, and that
            // failure is logged only at debug level.
            if (NativeMethods.EmCtrlSupportedFineContrast(serial, product))
            {
                NativeMethods.EmCtrlFineContrast fc = NativeMethods.EmCtrlFineContrast.EMC_FC_UNDEFINED;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetFineContrast(serial, product, ref fc)))
                {
                    return (uint)fc;
                }
                else
                {
                    App.appController.logController.logger.Debug("0");
                }
            }

            return null;
        }

        /// <summary>
        /// Change setting colors
        /// </summary>
        public bool setColorMode(string serial, string product, uint colorModeId)
        {
            // Writes only when the mode is in the monitor's cached list and differs from the
            // current one. False comes back when the mode already matches as well as on every
            // failure, so false alone doesn't mean an error.
            if (NativeMethods.EmCtrlSupportedFineContrast(serial, product))
            {
                if (isSupportedColorMode(serial, product, colorModeId))
                {
                    uint? colorModeIdSrc = getColorMode(serial, product);
                    if (colorModeIdSrc != null)
                    {
                        if (colorModeId != colorModeIdSrc)
                        {
                            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetFineContrast(serial, product, (NativeMethods.EmCtrlFineContrast)colorModeId)))
                            {
                                return true;
                            }
                            else
                            {
                                App.appController.logController.logger.Error("0");
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Acquire settings value of brightness.
        /// </summary>
        public uint? getBrightness(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedBrightness(serial, product))
            {
                uint step = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetBrightnessForStep(serial, product, ref step)))
                {
                    return step;
                }
                else
                {
                    App.appController.logController.logger.Debug("0");
                }
            }

            return null;
        }

        /// <summary>
        /// Change setting brightness
        /// </summary>
        public bool setBrightness(string serial, string product, uint brightness)
        {
            // Brightness must be adjustable in the monitor's current color mode, which
            // isSupportedColorParam checks against the cached mode list.
            if (NativeMethods.EmCtrlSupportedBrightness(serial, product) &&
                isSupportedColorParam(serial, product, ColorMode.ColorParams.brightness))
            {
                // A current value equal to the request returns true without a write, and so does a
                // current value that can't be read.
                uint? brightnessSrc = getBrightness(serial, product);
                if (brightnessSrc != null)
                {
                    if (brightnessSrc != brightness)
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetBrightnessForStep(serial, product, brightness)))
                        {
                            App.appController.logController.logger.Debug("EmCtrlSetBrightnessForStep: " + brightness.ToString());
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acquire settings value of brightness.
        /// </summary>
        public double? getBrightnessForPercentage(string serial, string product)
        {
            // Percentage counterpart of getBrightness; a failed read here is logged as an error,
            // not at debug level.
            if (NativeMethods.EmCtrlSupportedBrightness(serial, product))
            {
                double step = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetBrightnessForPercentage(serial, product, ref step)))
                {
                    return step;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return null;
        }

        /// <summary>
        /// Change setting brightness
        /// </summary>
        public bool setBrightnessForPercentage(string serial, string product, double brightnessPercentage)
        {
            // Unlike setBrightness, this writes without the color-parameter check and without
            // comparing to the current value.
            if (NativeMethods.EmCtrlSupportedBrightness(serial, product))
            {
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetBrightnessForPercentage(serial, product, brightnessPercentage)))
                {
                    App.appController.logController.logger.Debug("EmCtrlSetBrightnessForPercentage: " + brightnessPercentage.ToString());
                    return true;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return false;
        }

        /// <summary>
        /// Acquire settings value of contrast.
        /// </summary>
        public double? getContrastForPercentage(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedContrast(serial, product))
            {
                double step = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetContrastForPercentage(serial, product, ref step)))
                {
                    return step;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return null;
        }

        /// <summary>
        /// Acquire settings value of contrast.
        /// </summary>
        public uint? getContrast(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedContrast(serial, product))
            {
                uint step = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetContrastForStep(serial, product, ref step)))
                {
                    return step;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return null;
        }

        /// <summary>
        /// Change setting contrast
        /// </summary>
        public bool setContrast(string serial, string product, uint contrast)
        {
            // Same rules as setBrightness: contrast must be adjustable in the current mode, and
            // the result is true when unchanged or when the current value can't be read.
            if (NativeMethods.EmCtrlSupportedContrast(serial, product) &&
                isSupportedColorParam(serial, product, ColorMode.ColorParams.contrast))
            {
                uint? contrastSrc = getContrast(serial, product);
                if (contrastSrc != null)
                {
                    if (contrastSrc != contrast)
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetContrastForStep(serial, product, contrast)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Change setting contrast
        /// </summary>
        public bool setContrastForPercentage(string serial, string product, double contrastPercentage)
        {
            // Checks the color-parameter flag like setContrast, but writes without comparing to
            // the current value.
            if (NativeMethods.EmCtrlSupportedContrast(serial, product) &&
                isSupportedColorParam(serial, product, ColorMode.ColorParams.contrast))
            {
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetContrastForPercentage(serial, product, contrastPercentage)))
                {
                    return true;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return false;
        }

        /// <summary>
        /// Acquire the strength of ColorTemperature.
        /// </summary>
        public uint? getColorTemperature(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedColorTemperature(serial, product))
            {
                uint colorTemp = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetColorTemperature(serial, product, ref colorTemp)))
                {
                    return colorTemp;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return null;
        }

        /// <summary>
        /// Change colorTemp
        /// </summary>
        public bool setColorTemperature(string serial, string product, uint value)
        {
            // Same pattern as setBrightness, using the colorTemperature parameter flag.
            if (NativeMethods.EmCtrlSupportedColorTemperature(serial, product) &&
                isSupportedColorParam(serial, product, ColorMode.ColorParams.colorTemperature))
            {
                uint? colorTempSrc = getColorTemperature(serial, product);
                if (colorTempSrc != null)
                {
                    if (colorTempSrc != value)
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetColorTemperature(serial, product, value)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acquire gain range.
        /// </summary>
        public Tuple<int, int> getGainRange(string serial, string product)
        {
            // Item1 is the minimum and Item2 the maximum the library reports; null when gain is
            // unsupported or the read fails.
            if (NativeMethods.EmCtrlSupportedGain(serial, product))
            {
                int minGain = 0;
                int maxGain = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetRangeGain(serial, product, ref minGain, ref maxGain)))
                {
                    return new Tuple<int, int>(minGain, maxGain);
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return null;
        }

        /// <summary>
        /// Acquire gain value.
        /// </summary>
        public Tuple<uint, uint, uint> getGain(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedGain(serial, product))
            {

                // Reads R, G and B in turn and stops at the first failure; only then is the error
                // below logged, and any partial values are thrown away.
                uint rgain = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetGain(serial, product, ref rgain, NativeMethods.EmCtrlRGBParameter.EMC_PARAM_R)))
                {
                    uint ggain = 0;
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetGain(serial, product, ref ggain, NativeMethods.EmCtrlRGBParameter.EMC_PARAM_G)))
                    {
                        uint bgain = 0;
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetGain(serial, product, ref bgain, NativeMethods.EmCtrlRGBParameter.EMC_PARAM_B)))
                        {
                            return new Tuple<uint, uint, uint>(rgain, ggain, bgain);
                        }
                    }
                }

                App.appController.logController.logger.Error("0");
            }

            return null;
        }

        /// <summary>
        /// Change gain.
        /// </summary>
        public bool setGain(string serial, string product, uint rGain, uint gGain, uint bGain)
        {
            // Writes R, then G, then B. A failure stops the sequence, so earlier channels may
            // already hold their new values when false comes back.
            if (NativeMethods.EmCtrlSupportedGain(serial, product) &&
                isSupportedColorParam(serial, product, ColorMode.ColorParams.gain))
            {
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetGain(serial, product, rGain, NativeMethods.EmCtrlRGBParameter.EMC_PARAM_R)))
                {
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetGain(serial, product, gGain, NativeMethods.EmCtrlRGBParameter.EMC_PARAM_G)))
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetGain(serial, product, bGain, NativeMethods.EmCtrlRGBParameter.EMC_PARAM_B)))
                        {
                            App.appController.logController.logger.Debug("setGain: " + rGain.ToString() + ", " + gGain.ToString() + ", " + bGain.ToString());
                            return true;
                        }
                    }
                }

                App.appController.logController.logger.Error("0");
            }

            return false;
        }

        /// <summary>
        /// Acquire gamma values.
        /// </summary>
        public List<double> getGammaList(string serial, string product)
        {
            // Empty when gamma is unsupported; callers can't tell that from a monitor that lists
            // nothing.
            List<double> gammaList = new List<double>();

            // Only evsator monitor
            if (NativeMethods.EmCtrlSupportedGamma(serial, product))
            {
                uint num = 0;
                // Enumeration ends on EM_NO_MORE_DATA. Any other error is logged and also ends it,
                // since a monitor lost mid-read answers every later index with an error too.
                do
                {
                    double value = 0;
                    EmErrorMethods.EmError err = NativeMethods.EmCtrlEnumGamma(serial, product, num, ref value);
                    if (EmErrorMethods.EmSUCCEEDED(err))
                    {
                        // The single product string tested here keeps every entry, zero and
                        // negative values included, such as the -1 that setGamma accepts only for
                        // it; other products drop values that aren't positive. The test uses the
                        // raw product string.
                        if (product == "EV4340X")
                        {
                            gammaList.Add(value);
                        }
                        else if (value > 0)
                        {
                            gammaList.Add(value);
                        }
                    }
                    else if (err == EmErrorMethods.EmError.EM_NO_MORE_DATA)
                    {
                        break;
                    }
                    else
                    {
                        App.appController.logController.logger.Error("0");
                        break;
                    }
                    // The index advances only after a success; both other branches leave the loop.
                    num++;
                }
                while (true);
            }

            return gammaList;
        }

        /// <summary>
        /// Acquire gamma values.
        /// </summary>
        public double? getGamma(string serial, string product)
        {
            double fixedGamma;
            // The product test comes first so other products skip the color-mode read. For the
            // fixed-gamma product in the Dci mode the constant is returned without asking the
            // monitor; any other mode falls through to the device read.
            if (IsFixedGammaTargetProduct(product) &&
                TryGetFixedGamma(product, getColorMode(serial, product), out fixedGamma))
            {
                return fixedGamma;
            }

            if (NativeMethods.EmCtrlSupportedGamma(serial, product))
            {
                double gamma = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetGamma(serial, product, ref gamma)))
                {
                    return gamma;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return null;
        }

        /// <summary>
        /// Change gamma values.
        /// </summary>
        public bool setGamma(string serial, string product, double value)
        {
            // -1 is only accepted for EV4340X
            if (Math.Abs(-1 - value) < 0.01 && product != "EV4340X")
            {
                return false;
            }
            // Gamma must also be adjustable in the monitor's current color mode.
            if (NativeMethods.EmCtrlSupportedGamma(serial, product) &&
                isSupportedColorParam(serial, product, ColorMode.ColorParams.gamma))
            {
                // The comparison goes through getGamma, so for the fixed-gamma product in Dci a
                // request of 2.6 returns true with no write. An unreadable current gamma also
                // returns true without writing. Equality is exact on doubles, so a request of 2.2
                // against a reading of 2.2000001 still writes.
                var gammaSrc = getGamma(serial, product);
                if (gammaSrc != null)
                {
                    if (gammaSrc != value)
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetGamma(serial, product, value)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acquire Outside PhotoSensorAD Values.
        /// </summary>
        public uint? getOutsidePhotoSensorAD(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedOutsidePhotoSensorAD(serial, product))
            {
                uint outsidePhotoSensorAD = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetOutsidePhotoSensorAD(serial, product, ref outsidePhotoSensorAD)))
                {
                    return outsidePhotoSensorAD;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return null;
        }

        /// <summary>
        /// Acquire the color of the Monitor.
        /// </summary>
        public Tuple<uint, double, double, uint, double, uint> getColors(string serial, string product)
        {
            // Collects six values in a fixed order and returns null as soon as one is unavailable,
            // so a monitor lacking any one of them, for example the outside photo sensor, gets no
            // tuple at all.
            uint? colorModeId = getColorMode(serial, product);
            if (colorModeId == null) { return null; }

            double? brightness = getBrightnessForPercentage(serial, product);
            if (brightness == null) { return null; }

            double? contrast = getContrastForPercentage(serial, product);
            if (contrast == null) { return null; }
            // Truncates contrast to two decimals: 45.678 becomes 45.67. The product is converted
            // to decimal before flooring because that conversion rounds to 15 significant digits,
            // so 0.29 * 100, which is 28.999999999999996 as a double, floors to 29 and contrast
            // stays 0.29 rather than dropping to 0.28.
            contrast = (double)Math.Floor((decimal)(contrast.Value * 100)) / 100;

            uint? colorTemp = getColorTemperature(serial, product);
            if (colorTemp == null) { return null; }

            double? gamma = getGamma(serial, product);
            if (gamma == null) { return null; }

            uint? outsidePhotoSensorAD = getOutsidePhotoSensorAD(serial, product);
            if (outsidePhotoSensorAD == null) { return null; }

            return new Tuple<uint, double, double, uint, double, uint>
                ((uint)colorModeId, (double)brightness, (double)contrast, (uint)colorTemp, (double)gamma, (uint)outsidePhotoSensorAD);
        }

        /// <summary>
        /// Save ColorAdjustment.
        /// </summary>
        public bool save(string serial, string product)
        {
            // Saves the color group with EMC_SAVE_COLOR; there is no support check, so any failure
            // comes from the native call itself.
            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSave(serial, product, NativeMethods.EmCtrlSaveParameter.EMC_SAVE_COLOR)))
            {
                return true;
            }
            else
            {
                App.appController.logController.logger.Error("0");
            }

            return false;
        }

        /// <summary>
        /// Get whether the colormode is supported.
        /// </summary>
        public bool isSupportedColorMode(string serial, string product, uint colorModeId)
        {
            // Checks the mode list cached during detection; a monitor not in monitors reports
            // false for every mode.
            string key = Monitor.getKey(serial, product);
            if (monitors.ContainsKey(key))
            {
                if (monitors[key].colorModes.Where(colorMode => colorMode.id == colorModeId).ToArray().Length > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get whether setting of variables is supported.
        /// </summary>
        public bool isSupportedColorParam(string serial, string product, ColorMode.ColorParams colorParam)
        {
            NativeMethods.EmCtrlFineContrast fc = NativeMethods.EmCtrlFineContrast.EMC_FC_UNDEFINED;
            // Reads the current mode live, then looks up that mode's flags in the cached list.
            // Returns false when the read fails, the monitor isn't tracked, or the current mode is
            // missing from the list; the loop stops at the first matching ID either way.
            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetFineContrast(serial, product, ref fc)))
            {
                string key = Monitor.getKey(serial, product);
                if (monitors.ContainsKey(key))
                {
                    foreach (ColorMode colorMode in monitors[key].colorModes)
                    {
                        if (colorMode.id == (uint)fc)
                        {
                            if (colorMode.colorParams[colorParam]) { return true; } else { break; }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get active windows id.
        /// </summary>
        public uint? getActiveWindow(string serial, string product)
        {
            // Returns the native window value. A failed read is reported as Windows1, not null;
            // null means only that the feature is unsupported.
            if (NativeMethods.EmCtrlSupportedEVActiveWindow(serial, product))
            {
                NativeMethods.EmCtrlEVActiveWindow eVActiveWindow = NativeMethods.EmCtrlEVActiveWindow.EMC_EV_ACTIVEWINDOW_WINDOW_1;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetEVActiveWindow(serial, product, ref eVActiveWindow)))
                {
                    return (uint)eVActiveWindow;
                }
                else
                {
                    return (uint)WindowId.Windows1;
                }
            }

            return null;
        }

        /// <summary>
        /// Set active windows id.
        /// </summary>
        public bool setActiveWindow(string serial, string product, uint windowId)
        {
            if (NativeMethods.EmCtrlSupportedEVActiveWindow(serial, product))
            {
                // windowId is cast directly, so it must already be a native active-window value;
                // convertActiveWindowsToEmc performs that mapping from WindowId.
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetEVActiveWindow(serial, product, (NativeMethods.EmCtrlEVActiveWindow)windowId)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Set multi window layout
        /// </summary>
        public bool setMultiWindowLayout(string serial, string product, byte displayMode, byte layout,
                byte usbSelection, byte soundSelection,
                byte? pinpWindowPos, byte? pinpWindowSize, IReadOnlyList<uint> ports)
        {
            // An unsupported split display, a failed read of the allowed layouts, or a layout
            // sharing no bit with that mask each throw NotSupportedException instead of returning
            // false.
            if (!NativeMethods.EmCtrlSupportedSplitDisplaySettings(serial, product))
            {
                App.appController.logController.logger.Debug("0");
                throw new NotSupportedException();
            }

            uint allowed = 0;
            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetSupportedSplitDisplayLayout(serial, product, (NativeMethods.EmCtrlSplitDisplayMode)displayMode, ref allowed)))
            {
                // Bitwise test: with allowed equal to 0b0110, layout 0b0010 passes and layout
                // 0b0001 throws.
                if ((layout & allowed) == 0)
                {
                    App.appController.logController.logger.Debug("0");
                    throw new NotSupportedException();
                }
            }
            else
            {
                App.appController.logController.logger.Debug("0");
                throw new NotSupportedException();
            }

            NativeMethods.EmCtrlSplitDisplaySettings sd = new NativeMethods.EmCtrlSplitDisplaySettings();
            // Builds an unmanaged array of native port values, one per requested port, each
            // converted from a MonitorCapability.InputPort and written as a 32-bit integer.
            int n = ports.Count;
            int size = Marshal.SizeOf(Enum.GetUnderlyingType(typeof(NativeMethods.EmCtrlInputPort)));
            IntPtr prts = Marshal.AllocHGlobal(size * n);

            IntPtr tmp = prts;
            for (int i = 0; i < n; ++i)
            {
                uint port = convertInputPortToEmc(ports[i]);
                Marshal.WriteInt32(tmp, (int)port);
                // Steps by the marshalled size of the enum's underlying type so the entries sit
                // back to back.
                tmp = new IntPtr(tmp.ToInt64() + size);
            }

            sd.layout = (NativeMethods.EmCtrlSplitDisplayLayout)layout;
            // A null PinP position or size is sent as 0.
            sd.position = (NativeMethods.EmCtrlSplitDisplayPosition)(pinpWindowPos ?? 0);
            sd.size = (NativeMethods.EmCtrlSplitDisplaySize)(pinpWindowSize ?? 0);
            sd.usbWindow = usbSelection;
            sd.soundWindow = soundSelection;
            bool result = false;

            // The settings are written before the mode is switched; the result is true only when
            // both calls succeed.
            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetSplitDisplaySettings(serial, product, (NativeMethods.EmCtrlSplitDisplayMode)displayMode, sd, prts, (uint)n)))
            {
                if (!EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetSplitDisplayMode(serial, product, (NativeMethods.EmCtrlSplitDisplayMode)displayMode)))
                {
                    App.appController.logController.logger.Debug("0");
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                App.appController.logController.logger.Debug("0");
            }

            // The port buffer is freed after both native calls, whatever they returned.
            Marshal.FreeHGlobal(prts);

            return result;
        }

        /// <summary>
        /// Returns the native input-port value, not a MonitorCapability.InputPort; null when
        /// unsupported or unreadable.
        /// </summary>
        public uint? getInputPort(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedInputPort(serial, product))
            {
                NativeMethods.EmCtrlInputPort s = NativeMethods.EmCtrlInputPort.EMC_IP_UNDEFINED;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetInputPort(serial, product, ref s)))
                {
                    return (uint)s;
                }
                else
                {
                    App.appController.logController.logger.Debug("0");
                }
            }

            return null;
        }

        /// <summary>
        /// inputPort is cast directly to the native enum and compared with the native value from
        /// getInputPort. Returns false when it already matches, when the current port can't be
        /// read, or when the write fails.
        /// </summary>
        public bool setInputPort(string serial, string product, uint inputPort)
        {
            if (NativeMethods.EmCtrlSupportedInputPort(serial, product))
            {
                uint? prevInputPort = getInputPort(serial, product);
                if (prevInputPort != null)
                {
                    if (inputPort != prevInputPort)
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetInputPort(serial, product, (NativeMethods.EmCtrlInputPort)inputPort)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                }
            }

            return false;
        }

		// USB Power Delivery
		public MonitorCapability.USBPowerDeliveryType getUSBPowerDelivery(string serial, string product)
        {

            // Unknown comes back when the feature is unsupported or the read fails; any native
            // value other than HIGH maps to Normal.
            MonitorCapability.USBPowerDeliveryType result = MonitorCapability.USBPowerDeliveryType.Unknown;

            if (NativeMethods.EmCtrlSupportedUSBPowerDelivery(serial, product))
            {
                NativeMethods.EmCtrlUSBPowerDelivery usbPowerDelivery = NativeMethods.EmCtrlUSBPowerDelivery.EMC_USBPOWERDELIVERY_NORMAL;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetUSBPowerDelivery(serial, product, ref usbPowerDelivery)))
                {
                    switch (usbPowerDelivery)
                    {
                        case NativeMethods.EmCtrlUSBPowerDelivery.EMC_USBPOWERDELIVERY_NORMAL:
                            result = MonitorCapability.USBPowerDeliveryType.Normal;
                            break;
                        case NativeMethods.EmCtrlUSBPowerDelivery.EMC_USBPOWERDELIVERY_HIGH:
                            result = MonitorCapability.USBPowerDeliveryType.High;
                            break;
                        default:
                            result = MonitorCapability.USBPowerDeliveryType.Normal;
                            break;
                    }
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return result;

        }

        /// <summary>
        /// Set advance setting of libemc's thread status.
        /// </summary>
        public void allowParallel(bool Unsafe)
        {
            // Forwards the flag to the native library's thread-unsafe option; start passes true.
            NativeMethods.EmCtrlSetThreadUnsafeOption(Unsafe);
        }

        /// <summary>
        /// Request HID device detection.
        /// </summary>
        private void requestMonitorDetection(ReportType type)
        {
            // Replaces the slot with a fresh Report, so the worker sees one pending request
            // however many arrive before it wakes.
            lock (_monitorDetectionStateLock)
            {
                _reports[type] = new Report();
                _monitorDetectionPendingOrRunning = true;
            }
        }

        /// <summary>
        /// Consume a pending HID device detection.
        /// </summary>
        private bool tryConsumeMonitorDetectionReport(ReportType type)
        {
            // Clears the slot but keeps the busy flag true, marking the run as in progress.
            // Returns false when nothing is pending.
            lock (_monitorDetectionStateLock)
            {
                if (_reports[type] == null)
                {
                    return false;
                }

                _reports[type] = null;
                _monitorDetectionPendingOrRunning = true;
                return true;
            }
        }

        /// <summary>
        /// Mark HID device detection as idle unless another detection has been requested.
        /// </summary>
        private void completeMonitorDetectionIfIdle()
        {
            lock (_monitorDetectionStateLock)
            {
                // The busy flag stays true when a new request arrived during the run. Example:
                // findUsbMonitors queues a retry through refreshMonitors in the middle of
                // detection, so the slot is non-null here and the next iteration detects again.
                _monitorDetectionPendingOrRunning = _reports[ReportType.All] != null;
            }
        }

        /// <summary>
        /// setting on monitor_controller.
        /// </summary>
        private void DoWork()
        {
            // Cleared on entry, so a stop flag left from an earlier run doesn't end a new thread
            // at once.
            _requestStop = false;

            while (!_requestStop)
            {
                App.appController.logController.logger.Debug("10");

                // Sleeps first, so each iteration starts 500 ms after the previous one finished;
                // the real period is 500 ms plus the work.
                System.Threading.Thread.Sleep(500);
                try
                {
                    // Detection and rereads are skipped while the settings window is in use,
                    // unless the firmware update wizard is active and detection is not suppressed.
                    // The controller doWork calls further down run on every iteration regardless.
                    if (!App.appController.windowController.isSetting() ||
                        (App.appController.monitorFirmwareUpdateWizardManager.IsWizardActive &&
                         !_monitorDetectionSuppressionState.IsSuppressed))
                    {
                        App.appController.logController.logger.Debug("20");

                        // If there is a HID/EDID detection request from other controllers, perform the monitoring process.
                        if (tryConsumeMonitorDetectionReport(ReportType.All))
                        {
                            App.appController.logController.logger.Debug("doWork All");
                            try
                            {
                                // Holding _lockObject keeps HID report callbacks from walking the
                                // dictionary while findMonitors clears and rebuilds it; the
                                // color-setting sync runs under the same lock so it sees the
                                // finished list.
                                lock (_lockObject)
                                {
                                    App.appController.logController.logger.Debug("lock");

                                    findMonitors();

                                    // Synchronize the color mode with ColorSetting's monitor.
                                    App.appController.myColorSettingController.onDeviceChange();
                                }
                                App.appController.logController.logger.Debug("unlock");

                                // Raised outside the lock and on the worker thread, so handlers
                                // that touch UI objects must marshal to their dispatcher.
                                MonitorChanged?.Invoke(this, EventArgs.Empty);

                                if (App.appController.windowController.isMainWindowVisible() && App.appController.windowController.isHome())
                                {
                                    App.appController.logController.logger.Debug("Invoke pre");
                                    // Collapsing and re-showing the home page on its dispatcher
                                    // makes WPF lay it out and render it again with the new
                                    // monitor list; Invoke blocks the worker until the UI thread
                                    // has done this.
                                    App.appController.windowController.mainWindow.homePage.Dispatcher.Invoke(() =>
                                    {
                                        App.appController.logController.logger.Debug("Invoke start");
                                        App.appController.windowController.mainWindow.homePage.Visibility = Visibility.Collapsed;
                                        App.appController.windowController.mainWindow.homePage.Visibility = Visibility.Visible;
                                        App.appController.logController.logger.Debug("Invoke end");
                                    });
                                }

                                // Only the first completed detection sets oneShot on the server
                                // settings controller; later detections leave it alone.
                                if (!_completeFindingMonitors)
                                {
                                    _completeFindingMonitors = true;
                                    App.appController.serverSettingsController.oneShot = true;
                                    App.appController.logController.logger.Debug("oneShot");
                                }
                            }
                            finally
                            {
                                // Runs even when detection throws, so the busy flag is recomputed
                                // from the pending slot instead of staying true.
                                completeMonitorDetectionIfIdle();
                            }
                        }

                        App.appController.logController.logger.Debug("30");

                        // Reset the previous time if the clock went backwards.
                        if (_previousRegetDateTime > DateTime.Now.Ticks)
                        {
                            // Example: after the clock moves back an hour, the stored ticks lie
                            // ahead of now; without this reset the difference would stay negative
                            // and hold off the reread until the clock caught up.
                            _previousRegetDateTime = DateTime.Now.Ticks;
                        }

                        App.appController.logController.logger.Debug("40");

                        // Periodically reacquire monitor parameters.
                        // Interval of 30 minutes in Ticks: 10000 * 1000 * 60 * 30 = 1,800,000,000
                        if ((DateTime.Now.Ticks - _previousRegetDateTime) >= 1800000000)
                        {
                            App.appController.logController.logger.Debug("doWork regetMonitorParameters: " + (DateTime.Now.Ticks - _previousRegetDateTime).ToString());
                            // Rereads under the same lock as detection. The timestamp is taken
                            // after the reread, so the next one comes 30 minutes after this one
                            // ends.
                            lock (_lockObject)
                            {
                                regetMonitorParameters();
                            }
                            _previousRegetDateTime = DateTime.Now.Ticks;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from detection or rereads is logged and the loop goes on; the
                    // controller steps below still run in this iteration.
                    App.appController.logController.logger.Error("0", e);
                }

                App.appController.logController.logger.Debug("50");

                // Apply color mode of the automatic mode OFF.
                try
                {
                    // Each controller step has its own try block, so a failure in one doesn't skip
                    // the later ones; they run in this fixed order on every iteration, after
                    // detection.
                    App.appController.autoColorModeController.doWork();
                }
                catch (Exception e)
                {
                    App.appController.logController.logger.Error("1", e);
                }

                App.appController.logController.logger.Debug("60");

                // Control monitor's Power
                try
                {
                    App.appController.powerController.doWork();
                }
                catch (Exception e)
                {
                    App.appController.logController.logger.Error("2", e);
                }

                App.appController.logController.logger.Debug("70");

                // Multi-Monitor Sync
                try
                {
                    App.appController.multiMonitorSyncController.doWork();
                }
                catch (Exception e)
                {
                    App.appController.logController.logger.Error("3", e);
                }

                App.appController.logController.logger.Debug("80");

                // Circadian
                try
                {
                    App.appController.circadianController.doWork();
                }
                catch (Exception e)
                {
                    App.appController.logController.logger.Error("4", e);
                }

                App.appController.logController.logger.Debug("90");

                // Hotkeys
                try
                {
                    App.appController.hotkeyController.doWork();
                }
                catch (Exception e)
                {
                    App.appController.logController.logger.Error("4.5", e);
                }

                App.appController.logController.logger.Debug("95");

                // ServerSettings
                try
                {
                    App.appController.serverSettingsController.doWork();
                }
                catch (Exception e)
                {
                    App.appController.logController.logger.Error("5", e);
                }

                App.appController.logController.logger.Debug("100");

                // Auto Color Setting
                try
                {
                    App.appController.myColorSettingController.doWork();
                }
                catch (Exception e)
                {
                    App.appController.logController.logger.Error("6", e);
                }

                App.appController.logController.logger.Debug("120");
            }
        }

        /// <summary>
        /// One-shot: the timer is stopped first, then the queued lambda runs on the dispatcher
        /// thread and is cleared, so a later tick without a new show call does nothing.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            _dispatcherTimer.Stop();
            if (_lambda != null)
            {
                _lambda();
                _lambda = null;
            }
        }

        /// <summary>
        /// Native HID report callback registered by reportOn; h is compared with stored monitor
        /// handles, and pcdata points to nCnt items of nBits bits each.
        /// </summary>
        private void CallBackReportOn(uint h, UInt16 page, UInt16 usage, UInt16 nBits, UInt16 nCnt, IntPtr pcdata, IntPtr pvoid)
        {
            App.appController.logController.logger.Debug("CallBackReportOn");

            // Waits up to 5 s for the lock; if a detection holds it longer, the report is dropped
            // and only logged.
            if (System.Threading.Monitor.TryEnter(_lockObject, 5000))
            {
                App.appController.logController.logger.Debug("TryEnter true");
                try
                {
                    // The byte count rounds the bit total up: 8 bits by 3 items gives (24 + 7) / 8
                    // = 3 bytes, and 1 bit by 4 items gives (4 + 7) / 8 = 1 byte.
                    int dataSize = (nBits * nCnt + 7) / 8;
                    byte[] data = new byte[dataSize];
                    // With no data or a null pointer the array stays zero-filled and the handlers
                    // are still called.
                    if (dataSize > 0 && pcdata != IntPtr.Zero)
                    {
                        Marshal.Copy(pcdata, data, 0, dataSize);
                    }

                    foreach (Monitor monitor in supportedMonitorList())
                    {
                        // Compares the callback handle with the handles stored during detection.
                        // Only the first matching supported monitor gets the report, which goes to
                        // the power and multi-monitor sync controllers in that order.
                        if (new IntPtr(h) == monitor.handle)
                        {
                            App.appController.logController.logger.Debug("monitor: " + monitor.serial + " " + monitor.product);
                            App.appController.powerController.onReport(monitor.serial, monitor.product, page, usage, data);
                            App.appController.multiMonitorSyncController.onReport(monitor.serial, monitor.product, page, usage, data);
                            break;
                        }
                    }
                }
                finally
                {
                    // Released in finally so an exception from a handler doesn't leave the lock
                    // held.
                    System.Threading.Monitor.Exit(_lockObject);
                }
            }
            else
            {
                App.appController.logController.logger.Debug("TryEnter false");
            }
        }

        /// <summary>
        /// Only logs; it is registered together with CallBackReportOn.
        /// </summary>
        private void CallBackReportOff(uint h, IntPtr pvoid)
        {
            App.appController.logController.logger.Debug("CallBackReportOff");
        }

        /// <summary>
        /// Acquire display information.
        /// </summary>
        private void findMonitors()
        {
            // HID reports are stopped first, using the handles from the previous detection, and
            // only then released and cleared; reportOff walks supportedMonitorList, which would be
            // empty after Clear.
            App.appController.logController.logger.Debug("start");

            // Stop HID report.
            reportOff();

            // Release USB Monitors.
            releaseUsbMonitors();

            // Both dictionaries start empty, so every Monitor object is rebuilt and values cached
            // on the old objects, such as the gain table, are read again.
            monitors.Clear();
            lackInfoMonitors.Clear();

            App.appController.logController.logger.Info("Start monitor detection.");

            // Acquire display information (HID)
            findUsbMonitors();

            // Acquire display information (EDID)
            findEdidMonitors();

            // Give supported monitor information.
            attachMonitorCapability(App.appController.capabilityController.monitorCapabilities);

            // Update maximum brightness of monitors
            updateMaxCandela();

            // Setting of ecoview_sense.
            if (!App.appController.settingController.otherConfig.skipMonitorInitialization)
            {
                // Preconditions write settings to the monitors, so they are skipped when
                // skipMonitorInitialization is set; the parameter reread below still happens.
                setPreconditions();
            }

            // Reacquire monitor gain.
            regetMonitorParameters();

            // Update circadian report.
            App.appController.logController.logger.Debug("addCircadianReport");
            // The circadian report is added after the gains are read, and HID reports are enabled
            // last so callbacks only ever see a complete dictionary.
            App.appController.circadianController.addCircadianReport(false);

            // Start HID report.
            reportOn();

            App.appController.logController.logger.Debug("end");
            foreach (Monitor monitor in monitors.Values)
            {
                App.appController.logController.logger.Debug("product: " + monitor.product);
                App.appController.logController.logger.Debug("simplifiedProduct: " + monitor.simplifiedProduct);
                App.appController.logController.logger.Debug("serial: " + monitor.serial);
                App.appController.logController.logger.Debug("usb: " + monitor.usb.ToString());
                App.appController.logController.logger.Debug("signal: " + monitor.signal.ToString());
                App.appController.logController.logger.Debug("primary: " + monitor.primary.ToString());
                App.appController.logController.logger.Debug("manufacturerId: " + monitor.manufacturerId);
                App.appController.logController.logger.Debug("evsator: " + monitor.evsator.ToString());
                App.appController.logController.logger.Debug("supported: " + monitor.supported.ToString());

                App.appController.logController.logger.Debug("colorModes: ");
                foreach (ColorMode colorMode in monitor.colorModes)
                {
                    App.appController.logController.logger.Debug(colorMode.id.ToString() + ": " + colorMode.name);
                }

                App.appController.logController.logger.Debug("supportedAutoEcoView: " + monitor.supportedAutoEcoView.ToString());
                App.appController.logController.logger.Debug("isSucceededGetAutoEcoView: " + monitor.isSucceededGetAutoEcoView.ToString());
                App.appController.logController.logger.Debug("autoEcoView: " + monitor.autoEcoViewSettings.isAutoEcoViewEnabled.ToString());
                App.appController.logController.logger.Debug("supportedEcoViewSense: " + monitor.supportedEcoViewSense.ToString());
                App.appController.logController.logger.Debug("isSucceededGetEcoViewSense: " + monitor.isSucceededGetEcoViewSense.ToString());
                App.appController.logController.logger.Debug("ecoViewSense: " + monitor.ecoViewSense.ToString());
                App.appController.logController.logger.Debug("isSucceededGetgainOfEachColorTemperature: " + monitor.isSucceededGetgainOfEachColorTemperature.ToString());

                App.appController.logController.logger.Debug("monitorCapability: ");
                if (monitor.monitorCapability != null)
                {
                    App.appController.logController.logger.Debug(monitor.monitorCapability.product + ": " + monitor.monitorCapability.measureType.ToString());
                }
            }
            LogMonitors();
        }

        private void LogMonitors()
        {
            // A separate logger writes one info line per monitor, adding the screen bounds when a
            // Windows Forms screen has the same device name.
            log4net.ILog logger = LogManager.GetCurrentClassLogger();
            logger.Info("Monitors:");
            foreach (Models.Monitor m in monitors.Values)
            {
                // Matches on the vgaDeviceName from EDID detection; a monitor with no matching
                // screen logs Nothing.
                var target = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(x => m.vgaDeviceName == x.DeviceName);
                if (target == null)
                {
                    logger.Info($"Monitor: {m.product}({m.serial}), Supported: {m.supported}, Usb: {m.usb}, Signal: {m.signal}, Screens: Nothing");
                }
                else
                {
                    logger.Info($"Monitor: {m.product}({m.serial}), Supported: {m.supported}, Usb: {m.usb}, Signal: {m.signal}, Screens: {target.Bounds}");
                }
            }
        }

        /// <summary>
        /// Collect USB Connected Monitors.
        /// </summary>
        private void findUsbMonitors()
        {
            // EmCtrlFind enumerates USB-connected monitors and returns their count; indexes 0 to
            // count minus 1 are then passed to EmCtrlGetSerialProduct.
            uint monitorCount = NativeMethods.EmCtrlFind(new NativeMethods.EmCtrlCommunicationPass[1], (uint)NativeMethods.EmCtrlCommunicationPass.EMC_FIND_USB);

            App.appController.logController.logger.Info("Find USB Monitors.");
            App.appController.logController.logger.Info("monitorCount: " + monitorCount.ToString());

            for (uint id = 0; id < monitorCount; id++)
            {
                // Serial and product are read into 64-character buffers.
                StringBuilder serialNumber = new StringBuilder(64);
                StringBuilder productName = new StringBuilder(64);
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetSerialProduct(id, serialNumber, productName)))
                {
                    string serial = serialNumber.ToString();
                    string product = productName.ToString();
                    IntPtr h = IntPtr.Zero;
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetHIDHandle(serial, product, ref h)))
                    {
                        // A zero handle skips the monitor without a log; it is then missing from
                        // the count check at the end, which can trigger a retry.
                        if (h != IntPtr.Zero)
                        {

                            // Color Mode List
                            List<ColorMode> colorModes = new List<ColorMode>();
                            if (NativeMethods.EmCtrlSupportedFineContrast(serial, product))
                            {
                                // The name buffer size comes from the library; a size of 0 leaves
                                // every mode unnamed.
                                uint colorModeNameSize = NativeMethods.EmCtrlGetFineContrastNameSize(serial, product);
                                int colorModeCount = NativeMethods.EmCtrlGetFineContrastCount(serial, product);
                                for (int i = 0; i < colorModeCount; i++)
                                {
                                    NativeMethods.EmCtrlFineContrast colorModeId = NativeMethods.EmCtrlFineContrast.EMC_FC_TEXT;
                                    // Modes whose enumeration fails are skipped. The others are
                                    // kept even when the name, skip flag or information reads
                                    // fail, and those fields then keep the values the new
                                    // ColorMode holds.
                                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlEnumFineContrast(serial, product, (uint)i, ref colorModeId)))
                                    {
                                        ColorMode colorMode = new ColorMode((uint)colorModeId);

                                        if (colorModeNameSize > 0)
                                        {
                                            StringBuilder name = new StringBuilder((int)colorModeNameSize);
                                            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetFineContrastName(serial, product, colorModeId, name, colorModeNameSize)))
                                            {
                                                colorMode.name = name.ToString();
                                            }
                                        }
                                        if (NativeMethods.EmCtrlSupportedFineContrastSkip(serial, product))
                                        {
                                            bool skip = false;
                                            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetFineContrastSkip(serial, product, colorModeId, ref skip)))
                                            {
                                                colorMode.skip = skip;
                                            }
                                        }

                                        NativeMethods.EMC_FC_INFORMATION info = new NativeMethods.EMC_FC_INFORMATION();
                                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetFCInformation(serial, product, colorModeId, ref info)))
                                        {
                                            // Per-mode flags that isSupportedColorParam checks
                                            // before the brightness, contrast, color temperature,
                                            // gamma and gain writes.
                                            colorMode.colorParams[ColorMode.ColorParams.brightness] = info.flgBrightness;
                                            colorMode.colorParams[ColorMode.ColorParams.contrast] = info.flgContrast;
                                            colorMode.colorParams[ColorMode.ColorParams.colorTemperature] = info.flgColortemperature;
                                            colorMode.colorParams[ColorMode.ColorParams.gamma] = info.flgGamma;
                                            colorMode.colorParams[ColorMode.ColorParams.saturation] = info.flgSaturation;
                                            colorMode.colorParams[ColorMode.ColorParams.hue] = info.flgHue;
                                            colorMode.colorParams[ColorMode.ColorParams.gain] = info.flgGain;
                                            colorMode.colorParams[ColorMode.ColorParams.eXContrast] = info.flgEXContrast;
                                            colorMode.colorParams[ColorMode.ColorParams.sharpness] = info.flgSharpness;
                                            colorMode.colorParams[ColorMode.ColorParams.blackLevel] = info.flgBlackLevel;
                                            colorMode.colorParams[ColorMode.ColorParams.sixColorsAdjustment] = info.flg6ColorsAdjustment;
                                            colorMode.colorParams[ColorMode.ColorParams.reset] = info.flgReset;
                                        }

                                        colorModes.Add(colorMode);
                                    }
                                }
                            }

                            // Eco View
                            bool supportedAutoEcoView = NativeMethods.EmCtrlSupportedBrightRegulator(serial, product);

                            // Eco View Sense
                            bool supportedEcoViewSense = NativeMethods.EmCtrlSupportedEcoViewSense(serial, product);

                            // Eco View Optimizer
                            bool supportedEcoViewOptimizer = NativeMethods.EmCtrlSupportedEcoViewOptimizer(serial, product);

                            // Factory Panel Luminance
                            double rMeasuredCandela = 0;
                            // The measured candela count as valid only when all three channels are
                            // positive; the raw values are stored either way and later scaled by
                            // updateMaxCandela.
                            double gMeasuredCandela = 0;
                            double bMeasuredCandela = 0;
                            bool isSucceededGetMeasuredCandela = false;
                            if (NativeMethods.EmCtrlSupportedFactoryPanelLuminance(serial, product))
                            {
                                NativeMethods.EmCtrlFactoryPanelLuminance factoryPanelLuminance = new NativeMethods.EmCtrlFactoryPanelLuminance();
                                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetFactoryPanelLuminance(serial, product, ref factoryPanelLuminance)))
                                {
                                    rMeasuredCandela = factoryPanelLuminance.red;
                                    gMeasuredCandela = factoryPanelLuminance.green;
                                    bMeasuredCandela = factoryPanelLuminance.blue;

                                    if (rMeasuredCandela > 0 && gMeasuredCandela > 0 && bMeasuredCandela > 0)
                                    {
                                        isSucceededGetMeasuredCandela = true;
                                    }

                                    App.appController.logController.logger.Debug("rMeasuredCandela: " + rMeasuredCandela.ToString());
                                    App.appController.logController.logger.Debug("gMeasuredCandela: " + gMeasuredCandela.ToString());
                                    App.appController.logController.logger.Debug("bMeasuredCandela: " + bMeasuredCandela.ToString());
                                    App.appController.logController.logger.Debug("isSucceededGetMeasuredCandela: " + isSucceededGetMeasuredCandela.ToString());
                                }
                                else
                                {
                                    App.appController.logController.logger.Error("1");
                                }
                            }

                            // USB Power Delivery
                            MonitorCapability.USBPowerDeliveryType usbPowerDelivery = App.appController.monitorController.getUSBPowerDelivery(serial, product);
                            App.appController.logController.logger.Debug("usbPowerDelivery: " + usbPowerDelivery.ToString());

                            // Contrast
                            uint maxContrast = 0;
                            // Only the maximum contrast step is kept, and it counts as valid only
                            // when greater than 0.
                            bool isSucceededGetMaxContrast = false;
                            if (NativeMethods.EmCtrlSupportedContrast(serial, product))
                            {
                                uint maxStep = 0;
                                uint minStep = 0;
                                uint step = 0;
                                if (EmErrorMethods.EmSUCCEEDED(
                                    NativeMethods.EmCtrlGetRangeContrastForStep(serial, product, ref maxStep, ref minStep, ref step)))
                                {
                                    maxContrast = maxStep;
                                    if (maxContrast > 0)
                                    {
                                        isSucceededGetMaxContrast = true;
                                    }
                                }
                                else
                                {
                                    App.appController.logController.logger.Error("2");
                                }
                            }

                            // DisplayPort Version
                            string displayPortVersion = "";
                            // Listed products have their DP version read from the monitor; any
                            // other product supporting the DP version feature is recorded as "1.2"
                            // without a read. An unreadable or unrecognised version leaves the
                            // empty string, which keeps the monitor out of
                            // supportedDaizyChainMonitorList.
                            if (DAIZY_CHAIN_SUPPORTED_MONITORS.Contains(product))
                            {
                                if (NativeMethods.EmCtrlSupportedDPVersion(serial, product))
                                {
                                    NativeMethods.EmCtrlDPVersion version = NativeMethods.EmCtrlDPVersion.EMC_DP_VERSION_1_1;
                                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetDPVersion(serial, product, ref version)))
                                    {
                                        switch (version)
                                        {
                                            case NativeMethods.EmCtrlDPVersion.EMC_DP_VERSION_1_1:
                                                displayPortVersion = "1.1";
                                                break;
                                            case NativeMethods.EmCtrlDPVersion.EMC_DP_VERSION_1_2:
                                                displayPortVersion = "1.2";
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (NativeMethods.EmCtrlSupportedDPVersion(serial, product))
                                {
                                    displayPortVersion = "1.2";
                                }
                            }

                            // Volume Adjustment
                            var supportedVolumeAdjustment = isSupportedVolumeAdjustment(serial, product);

                            // IsColorAdjustAvailable
                            var isColorAdjustAvailable = isColorAdjustAvailableCheck(serial, product);

                            // IsLocked
                            var isLocked = isMonitorLocked(serial, product);

                            // Multi window PBYP/PINP options
                            var isPbyPPinPAvailable = isPbyPPinPAvailableCheck(serial, product);

                            // Update
                            string key = Monitor.getKey(serial, product);
                            // An empty key leaves the monitor unrecorded, though register_monitor
                            // still runs for it.
                            if (key != String.Empty)
                            {
                                // The dictionary was cleared just before this pass and EDID is
                                // merged afterwards, so this branch is reached only when an
                                // earlier index produced the same key; the later index then
                                // overwrites the USB fields.
                                if (monitors.ContainsKey(key))
                                {
                                    monitors[key].usb = true;
                                    monitors[key].handle = h;
                                    monitors[key].colorModes = colorModes;
                                    monitors[key].supportedAutoEcoView = supportedAutoEcoView;
                                    monitors[key].supportedEcoViewSense = supportedEcoViewSense;
                                    monitors[key].supportedEcoViewOptimizer = supportedEcoViewOptimizer;
                                    monitors[key].color.rMeasuredCandela = rMeasuredCandela;
                                    monitors[key].color.gMeasuredCandela = gMeasuredCandela;
                                    monitors[key].color.bMeasuredCandela = bMeasuredCandela;
                                    monitors[key].color.isSucceededGetMeasuredCandela = isSucceededGetMeasuredCandela;
                                    monitors[key].color.maxContrast = maxContrast;
                                    monitors[key].color.isSucceededGetMaxContrast = isSucceededGetMaxContrast;
                                    monitors[key].usbPowerDelivery = usbPowerDelivery;
                                    monitors[key].displayPortVersion = displayPortVersion;
                                    monitors[key].supportedVolumeAdjustment = supportedVolumeAdjustment;
                                    monitors[key].isColorAdjustAvailable = isColorAdjustAvailable;
                                    monitors[key].isLocked = isLocked;
                                    monitors[key].isPbyPPinPAvailable = isPbyPPinPAvailable;
                                }
                                else
                                {
                                    Monitor monitor = new Monitor(serial, product);
                                    monitor.usb = true;
                                    monitor.handle = h;
                                    monitor.colorModes = colorModes;
                                    monitor.supportedAutoEcoView = supportedAutoEcoView;
                                    monitor.supportedEcoViewSense = supportedEcoViewSense;
                                    monitor.supportedEcoViewOptimizer = supportedEcoViewOptimizer;
                                    monitor.color.rMeasuredCandela = rMeasuredCandela;
                                    monitor.color.gMeasuredCandela = gMeasuredCandela;
                                    monitor.color.bMeasuredCandela = bMeasuredCandela;
                                    monitor.color.isSucceededGetMeasuredCandela = isSucceededGetMeasuredCandela;
                                    monitor.color.maxContrast = maxContrast;
                                    monitor.color.isSucceededGetMaxContrast = isSucceededGetMaxContrast;
                                    monitor.usbPowerDelivery = usbPowerDelivery;
                                    monitor.displayPortVersion = displayPortVersion;
                                    monitor.supportedVolumeAdjustment = supportedVolumeAdjustment;
                                    monitor.isColorAdjustAvailable = isColorAdjustAvailable;
                                    monitor.isLocked = isLocked;
                                    monitor.isPbyPPinPAvailable = isPbyPPinPAvailable;
                                    // hasEdidName is set true here as well, although the name came
                                    // over USB.
                                    monitor.hasEdidName = true;
                                    monitors[key] = monitor;
                                }
                            }

                            // Register supported Monitor (Emergency measures)
                            register_monitor(serial, product);

                            App.appController.logController.logger.Info("Setup OK: " + product + "(" + serial + ")");
                        }
                    }
                    else
                    {
                        App.appController.logController.logger.Error("Failed to get handle for " + product + "(" + serial + ")");
                    }
                }
            }

            // Retry acquisition of monitor information if acquisition fails.
            if ((uint)monitors.Count() != monitorCount && _retryRegetCount < RETRY_REGET_COUNT)
            {
                // Example: the library counts 2 monitors but one handle is zero, so 1 is
                // registered; another detection is queued and the counter rises. After
                // RETRY_REGET_COUNT consecutive retries the next mismatch takes the else branch,
                // which accepts it and resets the counter.
                App.appController.logController.logger.Info("registeredMonitorCount: " + monitors.Count().ToString() + ", Retry: " + _retryRegetCount.ToString());
                refreshMonitors(ReportType.All);
                _retryRegetCount++;

                if (App.appController.windowController.isMainWindowVisible() && App.appController.windowController.isHome())
                {
                    App.appController.windowController.mainWindow.homePage.DisableAnimationOnce();
                }
            }
            else
            {
                _retryRegetCount = 0;
            }
        }

        /// <summary>
        /// Release acquired information of USB Connected Monitors.
        /// </summary>
        private bool releaseUsbMonitors()
        {
            App.appController.logController.logger.Debug("releaseUsbMonitors");
            // A single call with no arguments releases every USB monitor the library holds.
            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlRelease()))
            {
                App.appController.logController.logger.Debug("success");
                return true;
            }
            else
            {
                App.appController.logController.logger.Error("0");
            }

            return false;
        }

        /// <summary>
        /// Register monitor capabilities from libemc.
        /// </summary>
        private void register_monitor(string serial, string product)
        {
            // Builds a capability from the monitor itself only when no existing capability has
            // exactly this raw product name and the monitor supplies a brightness table.
            // attachMonitorCapability later matches on simplifiedProduct, while this test uses the
            // raw product.
            if (App.appController.capabilityController.monitorCapabilities.All(monitor => monitor.product != product)
                && NativeMethods.EmCtrlSupportedBrightnessTable(serial, product))
            {
                int size = Marshal.SizeOf(typeof(uint));
                // tableSize goes in as the buffer capacity and is read back after the call; the
                // loop reads as many entries as it then holds.
                uint tableSize = 201;
                IntPtr pBrightnessTable = Marshal.AllocHGlobal(size * (int)tableSize);
                try
                {
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetBrightnessTable(serial, product, pBrightnessTable, ref tableSize)))
                    {
                        var valList = new List<uint>();
                        IntPtr tmp = pBrightnessTable;
                        for (int i = 0; i < tableSize; i++)
                        {
                            valList.Add((uint)Marshal.ReadInt32(tmp));
                            tmp = new IntPtr(tmp.ToInt64() + Marshal.SizeOf(typeof(uint)));
                        }
                        // Each entry is divided by the last one, so the last maps to 1.0; with a
                        // last value of 400, an entry of 100 becomes 0.25.
                        var maxVal = valList.Last();
                        var brightnessTable = new Dictionary<uint, double>();
                        for (int i = 0; i < tableSize; i++)
                        {
                            brightnessTable.Add((uint)i, (double)valList[i] / (double)maxVal);
                        }

                        NativeMethods.EmCtrlBrightnessCurveType curveType = NativeMethods.EmCtrlBrightnessCurveType.EMC_BRIGHTNESS_CURVE_CURVED;
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetBrightnessCurveType(serial, product, ref curveType)))
                        {
                            // A curved brightness curve selects Gray measurement, and any other
                            // curve type selects RGB.
                            MonitorCapability.MeasureType measureType = (curveType == NativeMethods.EmCtrlBrightnessCurveType.EMC_BRIGHTNESS_CURVE_CURVED ? MonitorCapability.MeasureType.Gray: MonitorCapability.MeasureType.RGB);
                            var usbInputPorts = new Dictionary<uint, string>();
                            // Every native port enum value is queried with a 100-character buffer;
                            // ports the monitor gives no name for are left out.
                            foreach(NativeMethods.EmCtrlInputPort i in Enum.GetValues(typeof(NativeMethods.EmCtrlInputPort)))
                            {
                                uint size1 = 100;
                                StringBuilder sb = new StringBuilder((int)size1);
                                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetPortName(serial, product, i, sb, ref size1)))
                                {
                                    usbInputPorts.Add(convertInputPortToUsb(i), sb.ToString());
                                }
                            }
                            // splitDisplaySize ends as the largest window count among modes with a
                            // non-zero layout mask: 1 for single, 2 for PinP or 2PbyP, 3 for 3PbyP
                            // and 4 for 4PbyP. Example: single and 3PbyP allowed gives 3, so three
                            // USB selections are created.
                            int splitDisplaySize = 0;
                            foreach(NativeMethods.EmCtrlSplitDisplayMode i in Enum.GetValues(typeof(NativeMethods.EmCtrlSplitDisplayMode)))
                            {
                                uint layout = 0;
                                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetSupportedSplitDisplayLayout(serial,product,i,ref layout)))
                                {
                                    if (layout != 0)
                                    {
                                        int result = 0;
                                        switch (i)
                                        {
                                            case NativeMethods.EmCtrlSplitDisplayMode.EMC_SPLIT_DISPLAY_MODE_SINGLE:
                                                result = 1;
                                                break;
                                            case NativeMethods.EmCtrlSplitDisplayMode.EMC_SPLIT_DISPLAY_MODE_PINP:
                                            case NativeMethods.EmCtrlSplitDisplayMode.EMC_SPLIT_DISPLAY_MODE_2PBYP:
                                                result = 2;
                                                break;
                                            case NativeMethods.EmCtrlSplitDisplayMode.EMC_SPLIT_DISPLAY_MODE_3PBYP:
                                                result = 3;
                                                break;
                                            case NativeMethods.EmCtrlSplitDisplayMode.EMC_SPLIT_DISPLAY_MODE_4PBYP:
                                                result = 4;
                                                break;
                                        }
                                        splitDisplaySize = Math.Max(splitDisplaySize, result);
                                    }
                                }
                            }
                            var splitUsbSelections = new Dictionary<uint, string>();
                            for(int i =0; i < splitDisplaySize; ++i)
                            {
                                // Keys start at 0 while the label shows i + 1, formatted through
                                // AppStrings.screenPosition.
                                splitUsbSelections.Add((uint)i, string.Format(AppStrings.screenPosition, i + 1));
                            }
                            // Only a "normal" duty of 100 is defined, so updateMaxCandela leaves
                            // these monitors' candela unchanged whatever their power delivery
                            // type.
                            var newMonitor = new MonitorCapability(product,
                                new Dictionary<string, double>()
                                {
                                    { "normal", 100 },
                                },
                                measureType,
                                new Dictionary<string, Dictionary<uint, double>>() { { "normal", brightnessTable } },
                                    usbInputPorts, splitUsbSelections
                            );
                            App.appController.capabilityController.register_collected_capability(newMonitor);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pBrightnessTable);
                }
            }
        }

        /// <summary>
		/// Collect EDID Connected Monitors.
        /// </summary>
        private void findEdidMonitors()
        {
            // Reads every screen from Libminfo2 and merges EDID details into monitors; screens
            // with an empty product name go to _lackInfoMonitors instead.
            IReadOnlyList<Libs.Libminfo2.MiScreen> miScreens = Libs.Libminfo2.MiScreen.AllScreens();

            App.appController.logController.logger.Info("Find EDID Monitors.");
            App.appController.logController.logger.Info($"monitorCount: {miScreens.Count()}");

            foreach (Libs.Libminfo2.MiScreen miScreen in miScreens)
            {
                string product = miScreen.Product;
                if (product != string.Empty)
                {
                    string serial = miScreen.Serial;
                    bool primary = miScreen.IsPrimary;
                    string manufacturerId = miScreen.Manufacturer;
                    // The evsator flag depends only on the EDID manufacturer ID matching this
                    // three-letter code.
                    bool evsator = manufacturerId == "ENC";
                    string vgaDeviceName = miScreen.VgaDeviceName;
                    Size screenSize = miScreen.ScreenSize;
                    ScreenRotation screenRotation = (ScreenRotation)miScreen.ScreenRotation;

                    // Update
                    string key = Monitor.getKey(serial, product);
                    if (key != string.Empty)
                    {
                        if (monitors.ContainsKey(key))
                        {
                            monitors[key].signal = true;
                            // primary is only raised, never lowered, so if several screens share
                            // this key the monitor stays primary once any of them is.
                            if (!monitors[key].primary)
                            {
                                monitors[key].primary = primary;
                            }
                            monitors[key].manufacturerId = manufacturerId;
                            monitors[key].evsator = evsator;
                            monitors[key].vgaDeviceName = vgaDeviceName;
                            monitors[key].screenSize = screenSize;
                            monitors[key].screenRotation = screenRotation;
                        }
                        else
                        {
                            // Screens seen by EDID but not over USB are added here without setting
                            // usb; supportedMonitorList includes only entries with usb true.
                            Monitor monitor = new Monitor(serial, product);
                            monitor.signal = true;
                            monitor.primary = primary;
                            monitor.manufacturerId = manufacturerId;
                            monitor.evsator = evsator;
                            monitor.vgaDeviceName = vgaDeviceName;
                            monitor.screenSize = screenSize;
                            monitor.screenRotation = screenRotation;
                            monitor.hasEdidName = true;
                            monitors[key] = monitor;
                        }
                    }

                    App.appController.logController.logger.Info("Setup OK: " + product + "(" + serial + ")");
                }
                else
                {
                    string vgaDeviceName = miScreen.VgaDeviceName;
                    string serial = miScreen.Serial;
                    bool primary = miScreen.IsPrimary;
                    string manufacturerId = miScreen.Manufacturer;
                    // Product code as four uppercase hex digits: 42 becomes "002A", and with
                    // manufacturer "ABC" the key is "ABC002A".
                    string productCode = miScreen.ProductCode.ToString("X4");
                    Size screenSize = miScreen.ScreenSize;
                    ScreenRotation screenRotation = (ScreenRotation)miScreen.ScreenRotation;

                    string key = manufacturerId + productCode;
                    // The synthetic key is passed as the product, and a later screen with the same
                    // key replaces the earlier one.
                    var monitor = new Monitor(serial, key);
                    monitor.signal = true;
                    monitor.primary = primary;
                    monitor.manufacturerId = manufacturerId;
                    monitor.evsator = false;
                    monitor.vgaDeviceName = vgaDeviceName;
                    monitor.screenSize = screenSize;
                    monitor.screenRotation = screenRotation;
                    monitor.hasEdidName = false;

                    _lackInfoMonitors[key] = monitor;

                    App.appController.logController.logger.Info($"Setup OK: {product}({serial})");
                }
            }
        }

        /// <summary>
        ///  Provides supported evsator monitor information.
        /// </summary>
        private void attachMonitorCapability(List<MonitorCapability> monitorCapabilities)
        {
            // The first capability whose product equals the monitor's simplified product wins;
            // monitors with no match are not touched.
            foreach (string key in monitors.Keys)
            {
                foreach (MonitorCapability monitor in monitorCapabilities)
                {
                    if (monitors[key].simplifiedProduct == monitor.product)
                    {
                        monitors[key].supported = true;
                        monitors[key].monitorCapability = monitor;
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///  Update Monitors Maximum Brightness.
        /// </summary>
        private void updateMaxCandela()
        {
            foreach (Monitor monitor in supportedMonitorList())
            {
                string usbPowerDeliveryStr = string.Empty;
                // Unknown and any other unlisted delivery type fall back to "normal".
                switch (monitor.usbPowerDelivery)
                {
                    case MonitorCapability.USBPowerDeliveryType.Normal:
                        usbPowerDeliveryStr = "normal";
                        break;
                    case MonitorCapability.USBPowerDeliveryType.High:
                        usbPowerDeliveryStr = "high";
                        break;
                    default:
                        usbPowerDeliveryStr = "normal";
                        break;
                }
                App.appController.logController.logger.Debug("usbPowerDeliveryStr: " + usbPowerDeliveryStr);

                // Scales all three measured candela by the duty percentage for the monitor's
                // delivery type: a reading of 400 with a duty of 80 becomes 400 * 80 / 100 = 320.
                // A missing key means no scaling. This runs once per detection on freshly read
                // values, so the scaling never compounds.
                if (monitor.monitorCapability.maxLuminanceDuty.ContainsKey(usbPowerDeliveryStr))
                {
                    double maxLuminanceDuty = (double)monitor.monitorCapability.maxLuminanceDuty[usbPowerDeliveryStr];

                    monitor.color.rMeasuredCandela = monitor.color.rMeasuredCandela * maxLuminanceDuty / 100;
                    monitor.color.gMeasuredCandela = monitor.color.gMeasuredCandela * maxLuminanceDuty / 100;
                    monitor.color.bMeasuredCandela = monitor.color.bMeasuredCandela * maxLuminanceDuty / 100;

                    App.appController.logController.logger.Debug("monitor.color.rMeasuredCandela: " + monitor.color.rMeasuredCandela.ToString());
                    App.appController.logController.logger.Debug("monitor.color.gMeasuredCandela: " + monitor.color.gMeasuredCandela.ToString());
                    App.appController.logController.logger.Debug("monitor.color.bMeasuredCandela: " + monitor.color.bMeasuredCandela.ToString());
                }
            }
        }

        /// <summary>
        /// Preliminary preparation for monitor
        /// </summary>
        private void setPreconditions()
        {
            // Runs in parallel over supported monitors that are on with a known signal;
            // compatibility mode is turned on only when the setting allows it, then power save and
            // whole-window color are enabled.
            Parallel.ForEach(supportedMonitorList(), (monitor) =>
            {
                if (isPowerOnAndSignalNotUnknown(monitor.serial, monitor.product))
                {
                    if (App.appController.settingController.otherConfig.allowUseCompatibilityMode)
                    {
                        compatibilityModeOn(monitor.serial, monitor.product);
                    }
                    powerSaveOn(monitor.serial, monitor.product);
                    enableWholeWindowColorSetting(monitor.serial, monitor.product);
                }
            });
        }

        /// <summary>
        /// Reacquire monitor gain.
        /// </summary>
        private void regetMonitorParameters()
        {
            // Update EcoView information of each monitor.
            updateCurrentEcos();

            // Platform Update
            foreach (Monitor monitor in supportedMonitorList())
            {
                // Gain tables are read once per Monitor object. Each detection builds new objects
                // and reads them again, while the 30-minute reread skips monitors that already
                // have one.
                if (!monitor.isSucceededGetgainOfEachColorTemperature)
                {
                    App.appController.logController.logger.Debug("gainOfEachColorTemperature: ");
                    App.appController.logController.logger.Debug("monitor: " + monitor.serial + " " + monitor.product);
                    Dictionary<uint, Tuple<uint, uint, uint>> gainOfEachColorTemperature = getGainDefinition(monitor.serial, monitor.product);
                    if (gainOfEachColorTemperature != null)
                    {
                        foreach (KeyValuePair<uint, Tuple<uint, uint, uint>> keyValue in gainOfEachColorTemperature)
                        {
                            App.appController.logController.logger.Debug(keyValue.Key.ToString() + ": " + keyValue.Value.Item1.ToString() + ", " + keyValue.Value.Item2.ToString() + ", " + keyValue.Value.Item3.ToString());
                        }

                        monitor.isSucceededGetgainOfEachColorTemperature = true;
                        monitor.gainOfEachColorTemperature = gainOfEachColorTemperature;

                        // Circadian gains are updated after each monitor's table arrives, so two
                        // new monitors cause two updateGains calls.
                        App.appController.circadianController.updateGains(false);
                    }
                    else
                    {
                        App.appController.logController.logger.Debug("0");
                    }
                }
            }
        }

        private bool reportOn()
        {
            bool result = true;
            // New delegates are assigned to the fields before registration and replace the earlier
            // ones.
            _onCb = new MctrlMethods.lpfnReportOn(CallBackReportOn);
            _offCb = new MctrlMethods.lpfnReportOff(CallBackReportOff);

            foreach (Monitor monitor in supportedMonitorList())
            {
                // Registers callbacks on each supported monitor's handle; a failure is logged and
                // the loop continues, with false returned at the end.
                if (EmErrorMethods.EmSUCCEEDED(MctrlMethods.EmReportON(monitor.handle, _onCb, _offCb, IntPtr.Zero)))
                {
                    App.appController.logController.logger.Debug("success");
                }
                else
                {
                    result = false;
                    App.appController.logController.logger.Error("0");
                }
            }


            return result;
        }

        private bool reportOff()
        {
            bool result = true;

            // Uses the handles in the current dictionary, which is why findMonitors calls this
            // before clearing it.
            foreach (Monitor monitor in supportedMonitorList())
            {
                App.appController.logController.logger.Debug("reportOff: " + monitor.serial + " " + monitor.product);
                if (EmErrorMethods.EmSUCCEEDED(MctrlMethods.EmReportOFF(monitor.handle)))
                {
                    App.appController.logController.logger.Debug("success");
                }
                else
                {
                    result = false;
                    App.appController.logController.logger.Error("0");
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a HID feature by usage page and ID: EmGetFixedDataEx describes the item, and the
        /// array is read only when the library reports little-endian data. On failure buf is a
        /// 1-byte array.
        /// </summary>
        private bool get(IntPtr h, uint page, uint id, out byte[] buf)
        {
            buf = new byte[1];
            IntPtr hMonitor = h;
            ushort usPage = (ushort)page;
            ushort usId = (ushort)id;
            byte ucInterfaceNo = 0;
            long lVid = 0;
            long lPid = 0;
            bool bBigEndian = true;
            ulong ulDataBits = 0;
            ushort usBits = 0;
            ushort usCount = 0;
            IntPtr ptReport = new IntPtr();
            if (EmErrorMethods.EmSUCCEEDED(MctrlMethods.EmGetFixedDataEx(hMonitor, usPage, usId, ref ucInterfaceNo, ref lVid, ref lPid, ref bBigEndian, ref ulDataBits, ref usBits, ref usCount, ptReport)))
            {
                if (bBigEndian == false)
                {
                    // Length is bytes per item times item count, with the integer division done
                    // first: 16 bits by 3 items gives 6 bytes, and 12 bits count as 1 byte per
                    // item.
                    ulong buflen = (ulong)(usBits / 8 * usCount);
                    buf = new byte[buflen];
                    if (EmErrorMethods.EmSUCCEEDED(MctrlMethods.EmGetFeatureArray(hMonitor, usPage, usId, buf, buflen)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes a HID feature array by page and ID after the same descriptor lookup and
        /// little-endian check as get; the length sent comes from the descriptor, not from buf.
        /// </summary>
        private bool set(IntPtr h, uint page, uint id, byte[] buf)
        {
            IntPtr hMonitor = h;
            ushort usPage = (ushort)page;
            ushort usId = (ushort)id;
            byte ucInterfaceNo = 0;
            long lVid = 0;
            long lPid = 0;
            bool bBigEndian = true;
            ulong ulDataBits = 0;
            ushort usBits = 0;
            ushort usCount = 0;
            IntPtr ptReport = new IntPtr();
            if (EmErrorMethods.EmSUCCEEDED(MctrlMethods.EmGetFixedDataEx(hMonitor, usPage, usId, ref ucInterfaceNo, ref lVid, ref lPid, ref bBigEndian, ref ulDataBits, ref usBits, ref usCount, ptReport)))
            {
                if (bBigEndian == false)
                {
                    ulong buflen = (ulong)(usBits / 8 * usCount);
                    if (EmErrorMethods.EmSUCCEEDED(MctrlMethods.EmSetFeatureArray(hMonitor, usPage, usId, buf, buflen)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Turns compatibility mode on only when it reads as off. True only when a write happened,
        /// so a monitor already in that mode returns false.
        /// </summary>
        private bool compatibilityModeOn(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedCompatibilityMode(serial, product))
            {
                bool compatibilityMode = false;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetCompatibilityMode(serial, product, ref compatibilityMode)))
                {
                    if (!compatibilityMode)
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetCompatibilityMode(serial, product, true)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                }
                else
                {
                    App.appController.logController.logger.Error("1");
                }
            }

            return false;
        }

        /// <summary>
        /// Same pattern for power save: enabled only when it reads as off, and true only when a
        /// write happened.
        /// </summary>
        private bool powerSaveOn(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedPowerSaveSetting(serial, product))
            {
                bool powerSave = false;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetPowerSaveSetting(serial, product, ref powerSave)))
                {
                    if (!powerSave)
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetPowerSaveSetting(serial, product, true)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                }
                else
                {
                    App.appController.logController.logger.Error("1");
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only when the current split display mode's numeric value is not 0 and whole-window
        /// color is off; it then turns whole-window color on and saves with EMC_SAVE_PINP_PBYP.
        /// True only when both the set and the save succeed.
        /// </summary>
        private bool enableWholeWindowColorSetting(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedEnableWholeWindowColorSetting(serial, product) &&
                NativeMethods.EmCtrlSupportedSplitDisplayMode(serial, product))
            {
                NativeMethods.EmCtrlSplitDisplayMode displayMode = NativeMethods.EmCtrlSplitDisplayMode.EMC_SPLIT_DISPLAY_MODE_SINGLE;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetSplitDisplayMode(serial, product, ref displayMode)))
                {
                    if ((uint)displayMode != 0)
                    {
                        bool wholeWindow = false;
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetEnableWholeWindowColorSetting(serial, product, ref wholeWindow)))
                        {
                            if (!wholeWindow)
                            {
                                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetEnableWholeWindowColorSetting(serial, product, true)))
                                {
                                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSave(serial, product, NativeMethods.EmCtrlSaveParameter.EMC_SAVE_PINP_PBYP)))
                                    {
                                        return true;
                                    }
                                }
                                else
                                {
                                    App.appController.logController.logger.Error("0");
                                }
                            }
                        }
                        else
                        {
                            App.appController.logController.logger.Error("1");
                        }
                    }
                }
                else
                {
                    App.appController.logController.logger.Error("2");
                }
            }

            return false;
        }

        /// <summary>
        /// Acquire gain value on physical color temperature.
        /// </summary>
        private Dictionary<uint, Tuple<uint, uint, uint>> getGainDefinition(string serial, string product)
        {
            // Not supported
            if (NativeMethods.EmCtrlSupportedGainDefinition(serial, product))
            {
                try
                {
                    // Room for 25 gain-definition structs; freePtr keeps the start address because
                    // ptGainDefinition is advanced through the entries.
                    IntPtr ptGainDefinition = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.EmCtrlGainDefinition)) * 25);
                    IntPtr freePtr = ptGainDefinition;
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetGainDefinition(serial, product, ptGainDefinition)))
                    {
                        Dictionary<uint, Tuple<uint, uint, uint>> dic = new Dictionary<uint, Tuple<uint, uint, uint>>();
                        for (int i = 0; i < 25; i++)
                        {
                            NativeMethods.EmCtrlGainDefinition gainDefinition = Marshal.PtrToStructure<NativeMethods.EmCtrlGainDefinition>(ptGainDefinition);
                            // Keyed by the entry's color temperature, so a repeated temperature
                            // overwrites the earlier entry.
                            dic[gainDefinition.colorTemp] = new Tuple<uint, uint, uint>((uint)gainDefinition.red, (uint)gainDefinition.green, (uint)gainDefinition.blue);
                            ptGainDefinition = IntPtr.Add(ptGainDefinition, Marshal.SizeOf(typeof(NativeMethods.EmCtrlGainDefinition)));
                        }

                        Marshal.FreeHGlobal(freePtr);

                        return dic;
                    }
                }
                catch (Exception e)
                {
                    // Marshalling exceptions are logged and turn into null, which
                    // regetMonitorParameters treats as not yet read.
                    App.appController.logController.logger.Error("0", e);
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers the three-point format when it is supported, otherwise the V2 format. The type
        /// is set before reading, so a failed read returns that type with the other fields as the
        /// new object holds them; with neither format supported the object comes back untouched.
        /// </summary>
        public AutoEcoViewSettings getAutoEcoViewDetailSettings(string serial, string product)
        {
            AutoEcoViewSettings settings = new AutoEcoViewSettings();

            if (NativeMethods.EmCtrlSupportedAutoEcoViewSettings(serial, product))
            {
                // AutoEcoViewSettings
                settings.autoEcoViewType = AutoEcoViewSettings.AutoEcoViewType.TYPE_3POINTS;
                NativeMethods.EmCtrlAutoEcoViewSettings aes = new NativeMethods.EmCtrlAutoEcoViewSettings();
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetAutoEcoViewSettings(serial, product, ref aes)))
                {
                    settings.maxPointBrightness = aes.maxPointBrightness;
                    settings.maxPointAmbientLightLevel = (AutoEcoViewSettings.AutoEcoViewAmbientLightLevel)aes.maxPointAmbientLightLevel;

                    settings.minPointBrightness = aes.minPointBrightness;
                    settings.minPointAmbientLightLevel = (AutoEcoViewSettings.AutoEcoViewAmbientLightLevel)aes.minPointAmbientLightLevel;

                    settings.inflectionPointBrightness = aes.inflectionPointBrightness;
                    settings.inflectionPointAmbientLight = aes.inflectionPointAmbientLight;

                    // The V2 fields are null for a three-point monitor, and below the three-point
                    // fields are null for a V2 monitor.
                    settings.brightPointBrightness = null;
                    settings.brightPointAmbientLight = null;
                    settings.darkPointBrightness = null;
                    settings.darkPointAmbientLight = null;
                }
            }
            else if (NativeMethods.EmCtrlSupportedAutoEcoViewSettingsV2(serial, product))
            {
                // AutoEcoViewSettingsV2
                settings.autoEcoViewType = AutoEcoViewSettings.AutoEcoViewType.TYPE_VER2;
                NativeMethods.EmCtrlAutoEcoViewSettingsV2 aesv2 = new NativeMethods.EmCtrlAutoEcoViewSettingsV2();
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetAutoEcoViewSettingsV2(serial, product, ref aesv2)))
                {
                    settings.maxPointBrightness = null;
                    settings.maxPointAmbientLightLevel = null;
                    settings.minPointBrightness = null;
                    settings.minPointAmbientLightLevel = null;
                    settings.inflectionPointBrightness = null;
                    settings.inflectionPointAmbientLight = null;

                    settings.brightPointBrightness = aesv2.brightPointBrightness;
                    settings.brightPointAmbientLight = aesv2.brightPointAmbientLight;
                    settings.darkPointBrightness = aesv2.darkPointBrightness;
                    settings.darkPointAmbientLight = aesv2.darkPointAmbientLight;
                }
            }

            return settings;
        }

        /// <summary>
        /// Picks the format from the requested type, and the monitor must support that format.
        /// Compares with the current settings and returns true without writing when every field of
        /// that format matches.
        /// </summary>
        public bool setAutoEcoViewDetailSettings(string serial, string product, AutoEcoViewSettings autoEcoViewSettings)
        {
            if (autoEcoViewSettings.autoEcoViewType == AutoEcoViewSettings.AutoEcoViewType.TYPE_3POINTS)
            {
                if (NativeMethods.EmCtrlSupportedAutoEcoViewSettings(serial, product))
                {
                    // AutoEcoViewSettings
                    AutoEcoViewSettings srcAutoEcoViewSettings = getAutoEcoViewDetailSettings(serial, product);
                    if (srcAutoEcoViewSettings.maxPointBrightness == autoEcoViewSettings.maxPointBrightness &&
                        srcAutoEcoViewSettings.maxPointAmbientLightLevel == autoEcoViewSettings.maxPointAmbientLightLevel &&
                        srcAutoEcoViewSettings.minPointBrightness == autoEcoViewSettings.minPointBrightness &&
                        srcAutoEcoViewSettings.minPointAmbientLightLevel == autoEcoViewSettings.minPointAmbientLightLevel &&
                        srcAutoEcoViewSettings.inflectionPointBrightness == autoEcoViewSettings.inflectionPointBrightness &&
                        srcAutoEcoViewSettings.inflectionPointAmbientLight == autoEcoViewSettings.inflectionPointAmbientLight
                        )
                    {
                        return true;
                    }
                    else
                    {
                        NativeMethods.EmCtrlAutoEcoViewSettings aes = new NativeMethods.EmCtrlAutoEcoViewSettings();
                        // Each nullable field is cast to its native type; casting a null Nullable
                        // throws InvalidOperationException, so every field of the chosen format
                        // must be set.
                        aes.maxPointBrightness = (ushort)autoEcoViewSettings.maxPointBrightness;
                        aes.maxPointAmbientLightLevel = (NativeMethods.EmCtrlAutoEcoViewAmbientLightLevel)autoEcoViewSettings.maxPointAmbientLightLevel;
                        aes.minPointBrightness = (ushort)autoEcoViewSettings.minPointBrightness;
                        aes.minPointAmbientLightLevel = (NativeMethods.EmCtrlAutoEcoViewAmbientLightLevel)autoEcoViewSettings.minPointAmbientLightLevel;
                        aes.inflectionPointBrightness = (ushort)autoEcoViewSettings.inflectionPointBrightness;
                        aes.inflectionPointAmbientLight = (ushort)autoEcoViewSettings.inflectionPointAmbientLight;
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetAutoEcoViewSettings(serial, product, aes)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                }
            }
            else if (autoEcoViewSettings.autoEcoViewType == AutoEcoViewSettings.AutoEcoViewType.TYPE_VER2)
            {
                if (NativeMethods.EmCtrlSupportedAutoEcoViewSettingsV2(serial, product))
                {
                    // AutoEcoViewSettingsV2
                    AutoEcoViewSettings srcAutoEcoViewSettings = getAutoEcoViewDetailSettings(serial, product);
                    if (srcAutoEcoViewSettings.brightPointBrightness == autoEcoViewSettings.brightPointBrightness &&
                        srcAutoEcoViewSettings.brightPointAmbientLight == autoEcoViewSettings.brightPointAmbientLight &&
                        srcAutoEcoViewSettings.darkPointBrightness == autoEcoViewSettings.darkPointBrightness &&
                        srcAutoEcoViewSettings.darkPointAmbientLight == autoEcoViewSettings.darkPointAmbientLight
                        )
                    {
                        return true;
                    }
                    else
                    {
                        NativeMethods.EmCtrlAutoEcoViewSettingsV2 aesv2 = new NativeMethods.EmCtrlAutoEcoViewSettingsV2();
                        // Same rule for V2: all four V2 fields must be non-null or the cast
                        // throws.
                        aesv2.brightPointBrightness = (ushort)autoEcoViewSettings.brightPointBrightness;
                        aesv2.brightPointAmbientLight = (ushort)autoEcoViewSettings.brightPointAmbientLight;
                        aesv2.darkPointBrightness = (ushort)autoEcoViewSettings.darkPointBrightness;
                        aesv2.darkPointAmbientLight = (ushort)autoEcoViewSettings.darkPointAmbientLight;
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetAutoEcoViewSettingsV2(serial, product, aesv2)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                }
            }

            // False also when the type is neither format or the monitor doesn't support the
            // requested one.
            return false;
        }

        /// <summary>
        /// Reset monitor gain.
        /// </summary>
        public bool resetColorSettings(string serial, string product)
        {
            // Resets the color group with EMC_RESET_COLOR; no support check is made before the
            // call.
            if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlReset(serial, product, NativeMethods.EmCtrlResetParameter.EMC_RESET_COLOR)))
            {
                return true;
            }
            else
            {
                App.appController.logController.logger.Error("0");
            }

            return false;
        }

		// Launcher
		public bool isSupportedVolumeAdjustment(string serial, string product)
        {
             return NativeMethods.EmCtrlSupportedAudioVolume(serial, product);
        }
        
        public ulong? getCurrentVolume(string serial, string product)
        {
            if (NativeMethods.EmCtrlSupportedAudioVolume(serial, product))
            {
                ulong vol = 0;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetAudioVolume(serial, product, ref vol)))
                {
                    return vol;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }
            return null;
        }

        public bool setCurrentVolume(string serial, string product, ulong value)
        {
            if (NativeMethods.EmCtrlSupportedAudioVolume(serial, product))
            {
                // An unreadable volume compares as 0, so a request for 0 then returns true with no
                // write; any other value is written.
                var srcValue = getCurrentVolume(serial, product);
                if (srcValue.GetValueOrDefault() != value)
                {
                    if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetAudioVolume(serial, product, value)))
                    {
                        return true;
                    }
                    else
                    {
                        App.appController.logController.logger.Error("0");
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        public bool saveCurrentVolume(string serial, string product)
        {
            // Saves with EMC_SAVE_AUDIO_SETTING; setCurrentVolume doesn't save on its own.
            if (NativeMethods.EmCtrlSupportedAudioVolume(serial, product))
            {
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSave(serial, product, NativeMethods.EmCtrlSaveParameter.EMC_SAVE_AUDIO_SETTING)))
                {
                    return true;
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return false;
        }

        /// <summary>
        /// Get EcoView-Optimizer setting value.
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="product"></param>
        /// <returns>Result</returns>
        public Result<bool> getEcoViewOptimizer(string serial, string product)
        {
            // Same shape as getAutoEcoViewWithStatus: Fail for an unsupported or unreadable
            // monitor, with only the read failure logged.
            if (NativeMethods.EmCtrlSupportedEcoViewOptimizer(serial, product))
            {
                bool v = false;
                if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlGetEcoViewOptimizerEnable(serial, product, ref v)))
                {
                    return Result<bool>.Ok(v);
                }
                else
                {
                    App.appController.logController.logger.Error("0");
                }
            }

            return Result<bool>.Fail();
        }

        /// <summary>
        /// Set EcoView-Optimizer setting value.
        /// </summary>
        /// <param name="serial">Monitor serialNo</param>
        /// <param name="product">Monitor product name</param>
        /// <param name="value">To set the value true:ON false:OFF</param>
        public bool setEcoViewOptimizer(string serial, string product, bool value)
        {
            // Reads first and returns true without a write when the value already matches; false
            // when unsupported, unreadable, or when the write fails.
            if (NativeMethods.EmCtrlSupportedEcoViewOptimizer(serial, product))
            {
                Result<bool> result = getEcoViewOptimizer(serial, product);
                if (result.Success)
                {
                    if (result.Value != value)
                    {
                        if (EmErrorMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetEcoViewOptimizerEnable(serial, product, value)))
                        {
                            return true;
                        }
                        else
                        {
                            App.appController.logController.logger.Error("0");
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adjustable only when the color mode can be read and key lock isn't on; an unreadable
        /// lock state counts as unlocked, as in isKeyLocked.
        /// </summary>
        public bool isColorAdjustAvailableCheck(string serial, string product)
        {
            return isMonitorAvailable(serial, product) && !isMonitorLocked(serial, product);
        }

        /// <summary>
        /// A successful color-mode read serves as the test of whether the monitor responds.
        /// </summary>
        private bool isMonitorAvailable(string serial, string product)
        {
            uint? colorModeId = getColorMode(serial, product);
            return colorModeId.HasValue;
        }

        /// <summary>
        /// Get whether the key lock is set.
        /// </summary>
        public bool isMonitorLocked(string serial, string product)
        {
            return isKeyLocked(serial, product);
        }

        // Multi Window

        public bool isPbyPPinPAvailableCheck(string serial, string product)
        {
            return isPbyPPinPAvailable(serial, product);
        }

        public bool isSplitDisplaySettingsUsbWindowSupported(string serial, string product)
        {
            return NativeMethods.EmCtrlSupportedSplitDisplaySettingsUSBWindow(serial, product);
        }

        /// <summary>
        /// Result
        /// </summary>
        public class Result<T>
        {
            /// <summary>
            /// Success
            /// </summary>
            public bool Success { get; private set; }

            /// <summary>
            /// Value
            /// </summary>
            public T Value { get; private set; }

            /// <summary>
            /// Initialize with failure.
            /// </summary>
            private Result()
            {
                // Failure leaves Value at default(T), so for bool Fail().Value is false, the same
                // as Ok(false); Success has to be checked first.
                Success = false;
                Value = default(T);
            }

            /// <summary>
            /// Initialize with success.
            /// </summary>
            /// <value>Value</value>
            private Result(T value)
            {
                Success = true;
                Value = value;
            }

            /// <summary>
            /// Success.
            /// </summary>
            public static Result<T> Ok(T value)
            {
                return new Result<T>(value);
            }

            /// <summary>
            /// Failure.
            /// </summary>
            public static Result<T> Fail()
            {
                return new Result<T>();
            }
        }
    }
}
