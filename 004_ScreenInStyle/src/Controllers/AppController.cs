/*
 * Owns the application's controllers and services and runs startup and shutdown. The constructor
 * calls init, which creates the controllers and a named mutex that is not yet owned. start then
 * tries to take the mutex without waiting. A second instance passes its arguments to execArg and
 * shuts down. The first instance loads capability and settings files, starts the controllers,
 * builds software and firmware update services that share one state store, clock and settings
 * object, and last creates the hidden window whose handle the PC and hotkey controllers need.
 * ExitApp stops monitors and hotkeys before shutdown, and Dispose releases the mutex and stops the
 * update and notification services.
 */
using log4net;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Libs.Firmware;
using ScreenInStyle.Models.FirmwareUpdate;
using ScreenInStyle.Models.LocalNotification;
using ScreenInStyle.Models.Settings;
using ScreenInStyle.Models.SoftwareUpdate;
using ScreenInStyle.Models.SystemHelpers;
using ScreenInStyle.Service.FirmwareUpdate;
using ScreenInStyle.ViewModels.Shim;
using ScreenInStyle.Views;
using ScreenInStyleCommon.FirmwareUpdate;
using ScreenInStyleCommon.MonitorManagement;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// The nullable getters return null until init has run; the throwing getters further down stay
    /// unset until start reaches the step that creates them.
    /// </summary>
    public class AppController : IDisposable
    {
        private DummyWindow? _dummyWindow;

        /// <summary>
        /// DummyWindowを取得する
        /// </summary>
        public DummyWindow? dummyWindow => _dummyWindow;

        private LogController? _logController;

        /// <summary>
        /// LogControllerを取得する
        /// </summary>
        public LogController? logController => _logController;

        private MessageController? _messageController;

        /// <summary>
        /// MessageControllerを取得する
        /// </summary>
        public MessageController? messageController => _messageController;

        private CapabilityController? _capabilityController;

        /// <summary>
        /// CapabilityControllerを取得する
        /// </summary>
        public CapabilityController? capabilityController => _capabilityController;

        private SettingController? _settingController;

        /// <summary>
        /// SettingControllerを取得する
        /// </summary>
        public SettingController? settingController => _settingController;

        private PcController? _pcController;

        /// <summary>
        /// PcControllerを取得する
        /// </summary>
        public PcController? pcController => _pcController;

        private MonitorController? _monitorController;

        /// <summary>
        /// MonitorControllerを取得する
        /// </summary>
        public MonitorController? monitorController => _monitorController;

        private WindowController? _windowController;

        /// <summary>
        /// WindowControllerを取得する
        /// </summary>
        public WindowController? windowController => _windowController;

        private AutoColorModeController? _autoColorModeController;

        /// <summary>
        /// AutoColorModeControllerを取得する
        /// </summary>
        public AutoColorModeController? autoColorModeController => _autoColorModeController;

        private PowerController? _powerController;

        /// <summary>
        /// PowerControllerを取得する
        /// </summary>
        public PowerController? powerController => _powerController;

        private MultiMonitorSyncController? _multiMonitorSyncController;

        /// <summary>
        /// MultiMonitorSyncControllerを取得する
        /// </summary>
        public MultiMonitorSyncController? multiMonitorSyncController => _multiMonitorSyncController;

        private CircadianController? _circadianController;

        /// <summary>
        /// CircadianControllerを取得する
        /// </summary>
        public CircadianController? circadianController => _circadianController;

        private HotkeyController? _hotkeyController;

        /// <summary>
        /// HotkeyControllerを取得する
        /// </summary>
        public HotkeyController? hotkeyController => _hotkeyController;

        private ServerSettingsController? _serverSettingsController;

        /// <summary>
        /// ServerSettingsControllerを取得する
        /// </summary>
        public ServerSettingsController? serverSettingsController => _serverSettingsController;

        private MyColorSettingController? _myColorSettingController;

        /// <summary>
        /// MyColorSettingControllerを取得する
        /// </summary>
        public MyColorSettingController? myColorSettingController => _myColorSettingController;

        private SlicerController? _slicerController;

        /// <summary>
        /// SlicerControllerを取得する
        /// </summary>
        public SlicerController? slicerController => _slicerController;

        private MousePointerUtilityController? _mousePointerController;

        /// <summary>
        /// MousePointerUtilityControllerを取得する
        /// </summary>
        public MousePointerUtilityController? mousePointerController => _mousePointerController;

        /// <summary>
        /// Unlike the getters above, this throws InvalidOperationException instead of returning
        /// null when start has not created the controller, for example in a second instance that
        /// returned early.
        /// </summary>
        private SoftwareUpdateController? _softwareUpdateController;

        /// <summary>
        /// SoftwareUpdateControllerを取得する
        /// </summary>
        public SoftwareUpdateController softwareUpdateController => _softwareUpdateController ?? throw new InvalidOperationException("Not initialized");

        /// <summary>
        /// SoftwareUpdateWizardManagerを取得する
        /// </summary>
        private SoftwareUpdateWizardManager? _softwareUpdateWizardManager;
        public SoftwareUpdateWizardManager softwareUpdateWizardManager => _softwareUpdateWizardManager ?? throw new InvalidOperationException("Not initialized");

        /// <summary>
        /// MonitorFirmwareUpdateWizardManagerを取得する
        /// </summary>
        private MonitorFirmwareUpdateWizardManager? _monitorFirmwareUpdateWizardManager;
        public MonitorFirmwareUpdateWizardManager monitorFirmwareUpdateWizardManager => _monitorFirmwareUpdateWizardManager ?? throw new InvalidOperationException("Not initialized");

        private ILocalNotificationService? _localNotificationService;

        /// <summary>
        /// LocalNotificationServiceを取得する
        /// </summary>
        public ILocalNotificationService localNotificationService => _localNotificationService ?? throw new InvalidOperationException("Not initialized");

        private MonitorFirmwareUpdateNotificationController? _monitorFirmwareUpdateNotificationController;

        /// <summary>
        /// Kept as the concrete type so start and Dispose can call Start and Stop, while
        /// firmwareUpdateService exposes it only as IFirmwareUpdateService.
        /// </summary>
        private FirmwareUpdateController? _firmwareUpdateController;
        /// <summary>
        /// Created once in init and handed to both MonitorController and FirmwareUpdateController,
        /// so both work on the same suppression state object.
        /// </summary>
        private MonitorDetectionSuppressionState? _monitorDetectionSuppressionState;

        /// <summary>
        /// FirmwareUpdateControllerを取得する
        /// </summary>
        public IFirmwareUpdateService firmwareUpdateService => _firmwareUpdateController ?? throw new InvalidOperationException("Not initialized");

        private IAppSettingsService? _appSettingsService;
        private IAppCapabilityService? _appCapabilityService;

        /// <summary>
        /// Named system mutex used to detect another running instance; it is set to null once
        /// closed in a second instance or released in Dispose.
        /// </summary>
        private Mutex? _mutex;

        public AppController()
        {
            // The constructor only builds objects; no controller is started until start is called.
            init();
        }

        ~AppController()
        {
            // The finalizer passes false, so it skips the mutex and service cleanup that runs only
            // through Dispose().
            Dispose(false);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void init()
        {
            _logController = new LogController();
            _messageController = new MessageController();
            _capabilityController = new CapabilityController();
            _settingController = new SettingController();
            _pcController = new PcController();
            _monitorDetectionSuppressionState = new MonitorDetectionSuppressionState();
            // The suppression state must exist before MonitorController is built, because the
            // constructor receives it; start later gives the same instance to the firmware
            // controller.
            _monitorController = new MonitorController(_monitorDetectionSuppressionState);
            _windowController = new WindowController();
            _autoColorModeController = new AutoColorModeController();
            _powerController = new PowerController();
            _multiMonitorSyncController = new MultiMonitorSyncController();
            _circadianController = new CircadianController();
            _hotkeyController = new HotkeyController();
            _serverSettingsController = new ServerSettingsController();
            _myColorSettingController = new MyColorSettingController();
            _slicerController = new SlicerController();
            _mousePointerController = new MousePointerUtilityController();

            // initiallyOwned is false, so creating the mutex takes no ownership; start tests
            // ownership with WaitOne(0).
            _mutex = new Mutex(false, "ScreenInStyle");
        }

        /// <summary>
        /// 開始
        /// </summary>
        public bool start()
        {
            _logController!.logger.Info("start");

            // 多重起動防止
            bool mainApp = _mutex!.WaitOne(0, false);
            // A zero timeout makes WaitOne return at once: true if this process now owns the
            // mutex, false if another instance holds it.
            if (!mainApp)
            {
                // 新しく起動してきたアプリケーションの引数をIPC経由で先に起動しているアプリケーションに向けて送信する。
                execArg(Environment.GetCommandLineArgs());

                // This instance never owned the mutex, so it is only closed and cleared; Dispose
                // then skips ReleaseMutex because _mutex is null.
                _mutex.Close();
                _mutex = null;
                Application.Current.Shutdown();

                // false tells the caller that startup stopped after the single-instance check.
                return false;
            }

            // An unsupported OS or a failed PC info lookup is only logged; startup goes on in both
            // cases.
            if (!_pcController!.isSupportedOs())
            {
                _logController!.logger.Error("0");
            }

            if (!_pcController!.getPcInfo(false))
            {
                _logController!.logger.Error("1");
            }

            // These debug lines only read the pc object filled by getPcInfo and change nothing.
            _logController!.logger.Debug("getPcInfo: ");
            _logController!.logger.Debug("name: " + _pcController!.pc.name);
            _logController!.logger.Debug("os: " + _pcController!.pc.os);
            _logController!.logger.Debug("architecture: " + _pcController!.pc.architecture);
            _logController!.logger.Debug("partOfDomain: " + _pcController!.pc.partOfDomain);
            _logController!.logger.Debug("domain: " + _pcController!.pc.domain);
            _logController!.logger.Debug("user: " + _pcController!.pc.user);
            _logController!.logger.Debug("manufacturer: " + _pcController!.pc.manufacturer);
            _logController!.logger.Debug("model: " + _pcController!.pc.model);
            _logController!.logger.Debug("serial: " + _pcController!.pc.serial);
            _logController!.logger.Debug("ipAddress: " + _pcController!.pc.ipAddress);
            _logController!.logger.Debug("ipv6Address: " + _pcController!.pc.ipv6Address);
            _logController!.logger.Debug("macAddress: " + _pcController!.pc.macAddress);
            _logController!.logger.Debug("department: " + _pcController!.pc.department);
            _logController!.logger.Debug("timeZone: " + _pcController!.pc.timeZone);
            _logController!.logger.Debug("language: " + _pcController!.pc.language);
            _logController!.logger.Debug("hibernationSleep: " + _pcController!.pc.hibernationSleep);
            _logController!.logger.Debug("screenSaver: " + _pcController!.pc.screenSaver);
            _logController!.logger.Debug("screenSaverPassword: " + _pcController!.pc.screenSaverPassword);
            _logController!.logger.Debug("sleepPassword: " + _pcController!.pc.sleepPassword);
            _logController!.logger.Debug("powerOffSeconds: " + _pcController!.pc.powerOffSeconds);
            _logController!.logger.Debug("lockPcSeconds: " + _pcController!.pc.lockPcSeconds);
            _logController!.logger.Debug("sleepPcSeconds: " + _pcController!.pc.sleepPcSeconds);

            // Capability and setting files are loaded before any controller starts, because later
            // steps read slicerConfig, slicerLayoutPresets, mpuConfig and serverSettingsConfig
            // from them.
            _capabilityController!.deserialize();
            _settingController!.deserialize(useOverrideFile: true);
            _settingController!.deserializeHelp();

            // new settings service
            _appCapabilityService = new AppCapabilityServiceShim();
            // The shims are created after deserialization; Settings.ServerSettings from this
            // service is passed to the firmware controller below.
            _appSettingsService = new AppSettingsServiceShim();

            var hotkeyDelay = new HotkeyDelayJson();
            // A load failure is logged and startup continues; the log line and the hotkey
            // controller then use whatever hotkeyDelay.Settings holds.
            try
            {
                hotkeyDelay.LoadOrStore();
            }
            catch (Exception e)
            {
                logController.logger.Error("Failed to load hotkey delay setting.", e);
            }
            logController.logger.Info($"Hotkey delay: {hotkeyDelay.Settings.WaitTime}");

            _monitorController!.start();
            _autoColorModeController!.start();
            _powerController!.start();
            _multiMonitorSyncController!.start();
            _circadianController!.start();
            _myColorSettingController!.start();
            // The slicer and the mouse pointer utility each get their own SuppressChecker, the
            // already started monitor controller and the shared logger.
            _slicerController!.start(settingController!.slicerConfig, capabilityController!.slicerLayoutPresets, monitorController!, new SuppressChecker(), logController.logger);
            _mousePointerController!.Start(settingController!.mpuConfig, new SuppressChecker(), monitorController!, logController.logger);

            // The service is stored through its interface; Start runs only when it is the concrete
            // LocalNotificationService, and Dispose stops it through the same cast.
            _localNotificationService = new LocalNotificationService();
            (_localNotificationService as LocalNotificationService)?.Start();

            // Both wizard managers must exist before the update controllers, which receive them
            // directly or read them through the lambda below.
            _softwareUpdateWizardManager = new SoftwareUpdateWizardManager();
            _monitorFirmwareUpdateWizardManager = new MonitorFirmwareUpdateWizardManager();

            var systemInfoProvider = new SystemInforProvider();
            // The software update controller receives the capability, settings and notification
            // services created above, a shared system info provider and a package folder under the
            // machine-wide CommonApplicationData directory.
            _softwareUpdateController = new SoftwareUpdateController(
                systemInfoProvider,
                _appCapabilityService!,
                _appSettingsService!,
                _localNotificationService!,
                new HttpClientFactoryShim(),
                _softwareUpdateWizardManager,
                TimeSpan.FromSeconds(10),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/EVSATOR/Screen InStyle/UpdatePackage");
            _softwareUpdateController.Start();

            // The same settings object, state store and clock go to both the cache and the
            // controller, so both read and write one firmware update state.
            var firmwareSettings = _settingController!.serverSettingsConfig!.centrallyManagedFirmwareUpdateSettings;
            var stateStore = new FirmwareUpdateStateStore();
            var clock = new SystemClock();
            // The cache gets its update sources from UpdateSourceFactory, which accepts only UNC
            // roots, and an EcdsaSignatureVerifier; GetAppVersion is passed as a method group, so
            // the version is read when the cache calls it.
            var firmwareUpdateCache = new FirmwareUpdateCache(
                stateStore,
                new UpdateSourceFactory(),
                new EcdsaSignatureVerifier(),
                clock,
                firmwareSettings,
                systemInfoProvider.GetAppVersion);
            // isUpdateCheckSuppressed is a lambda, so IsWizardActive is read at each call and
            // reports whether the firmware wizard is active at that moment.
            _firmwareUpdateController = new FirmwareUpdateController(
                stateStore,
                new Updater(),
                new MonitorServiceShim(),
                clock,
                firmwareSettings,
                _appSettingsService!.Settings.ServerSettings,
                firmwareUpdateCache,
                _monitorDetectionSuppressionState,
                isUpdateCheckSuppressed: () => _monitorFirmwareUpdateWizardManager.IsWizardActive);
            _firmwareUpdateController.Start();

            // Built after the firmware controller it takes as an argument, and started last among
            // the update services.
            _monitorFirmwareUpdateNotificationController = new MonitorFirmwareUpdateNotificationController(_firmwareUpdateController, _localNotificationService!, _monitorFirmwareUpdateWizardManager);
            _monitorFirmwareUpdateNotificationController.Start();

            // The hidden window is shown before its hwnd goes to the PC and hotkey controllers,
            // which take that handle in their start calls.
            _dummyWindow = new DummyWindow();
            _dummyWindow.Show();
            _pcController.start(_dummyWindow.hwnd);
            _hotkeyController.start(_dummyWindow.hwnd, hotkeyDelay.Settings);

            // Last, the first instance handles its own command-line switch, after the message
            // controller and the window exist.
            execArg(Environment.GetCommandLineArgs());

            return true;
        }

        /// <summary>
        /// ExitAppコマンドから呼び出される
        /// </summary>
        public void ExitApp()
        {
            // Monitor control is stopped and hotkeys are unregistered before Shutdown;
            // monitorController uses ! and so expects init to have run.
            monitorController!.stop();
            hotkeyController?.unregisterHotkey();

            Application.Current.Shutdown();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose() path cleans up managed objects; the finalizer call does
            // nothing here.
            if (disposing)
            {
                // A second instance clears _mutex in start, so it skips this release.
                if (_mutex != null)
                {
                    _mutex.ReleaseMutex();
                    _mutex.Close();
                    _mutex = null;
                }
                // The mouse pointer utility is disposed and the notification and firmware services
                // are stopped; the last two use ?. because start may have returned before creating
                // them.
                _mousePointerController!.Dispose();
                (_localNotificationService as LocalNotificationService)?.Stop();
                _monitorFirmwareUpdateNotificationController?.Stop();
                _firmwareUpdateController?.Stop();
            }
        }

        /// <summary>
        /// GetCommandLineArgs puts the executable path at index 0, so only args[1] is checked: "/m"
        /// shows the main window, "/off" runs the desktop-shortcut handler, and any other value is
        /// ignored.
        /// </summary>
        private void execArg(string[] args)
        {
            // Example: "app.exe /m" gives two entries and reaches the switch; "app.exe" alone
            // gives one entry and does nothing.
            if (args.Count() >= 2)
            {
                switch (args[1])
                {
                    case "/m":
                        _messageController!.showStartedAppMainWindow();
                        break;
                    case "/off":
                        _messageController!.onDesktopShortcut();
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
