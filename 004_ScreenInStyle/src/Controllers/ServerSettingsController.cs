/*
 * Keeps this PC in sync with a remote management server over HTTP and JSON: each doWork call
 * either applies commands queued from an earlier server reply or, when none are queued, polls the
 * server on a timer. A poll builds a Computer snapshot in generateComputer and posts it through
 * sendComputer. The post's continuation sorts the returned commands into _reports for app config
 * and _monitorConfigReports for monitor settings, to be applied by a later doWork call. Applying
 * them produces CommandResult entries, which are posted back with the next snapshot. _gotResponse
 * allows one post in flight at a time, and doWork holds the monitor controller's lock object while
 * it reads or changes the queues.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Emerror = ScreenInStyle.Libs.Emerror;
using ScreenInStyle.Libs.Libemc;
using ScreenInStyle.Models;
using System;
using System.Threading;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// doWork posts through App.appController.serverSettingsController but reads _commands from
    /// this object in its continuation, so the code relies on that shared instance being the one
    /// doWork runs on.
    /// </summary>
    public class ServerSettingsController
    {
        /// <summary>
        /// Outcomes of testConnection; a thrown exception, including a timeout, maps to
        /// ServerNotFound, the same as a 503 reply.
        /// </summary>
        public enum ConnectionTestResult { Success, ServerNotFound, ConnectionError, EmptyServerAddress };
        /// <summary>
        /// Key for _reports; AppConfig is the only member, so _reports holds a single slot.
        /// </summary>
        public enum ReportType { AppConfig };
        /// <summary>
        /// Logger named WebApi, used for request and response traces; failures are written to the
        /// application log controller's logger instead.
        /// </summary>
        log4net.ILog logger = log4net.LogManager.GetLogger("WebApi");

        /// <summary>
        /// Pending app-config command keyed by type, where null means nothing to apply; a newer
        /// type-2 command from the server replaces one that has not been applied yet.
        /// </summary>
        private Dictionary<ReportType, Report> _reports;
        /// <summary>
        /// Monitor-setting commands (type 3) waiting for doWorkMonitorConfig; they are applied in
        /// order, and the list is emptied afterwards even if applying throws.
        /// </summary>
        private List<Models.Server.Command> _monitorConfigReports;
        /// <summary>
        /// Poll period in seconds, compared against elapsed ticks in doWork; a server command of
        /// type 1 can change it.
        /// </summary>
        uint _interval;
        /// <summary>
        /// Set by onOK to force the next poll regardless of _interval, and cleared when that poll
        /// branch fires.
        /// </summary>
        bool _oneShot;
        /// <summary>
        /// DateTime.Now.Ticks of the last poll; it stays 0 until the first poll, which makes the
        /// first eligible poll fire at once.
        /// </summary>
        long _previousSendDateTime;
        /// <summary>
        /// False while a sendComputer post is pending; the post's continuation sets it back to true
        /// whether the post succeeded or failed.
        /// </summary>
        bool _gotResponse;
        /// <summary>
        /// Command list from the last sendComputer reply that returned true; an empty or failed
        /// reply leaves the previous list in place.
        /// </summary>
        List<Models.Server.Command> _commands;

        public bool oneShot { get => _oneShot; set => _oneShot = value; }

        public ServerSettingsController()
        {
            init();
        }

        /// <summary>
        /// Resets all polling state to empty queues and a 120-second interval, with _gotResponse
        /// true so that the next due poll can post immediately.
        /// </summary>
        public void init()
        {
            _reports = new Dictionary<ReportType, Report>();
            // The AppConfig slot must exist because doWork reads it through the indexer, which
            // throws KeyNotFoundException on a missing key.
            _reports[ReportType.AppConfig] = null;
            _monitorConfigReports = new List<Models.Server.Command>();
            _commands = new List<Models.Server.Command>();
            _interval = 120;
            _oneShot = false;
            _previousSendDateTime = 0;
            _gotResponse = true;
        }

        /// <summary>
        /// Checks a server with a GET to {serverAddress}/Server/ConnectionTest and maps the reply
        /// to a ConnectionTestResult; it does not touch any polling state.
        /// </summary>
        public async Task<ConnectionTestResult> testConnection(string serverAddress)
        {
            // This default stands when a 200 reply lacks a parsable testResult entry.
            ConnectionTestResult result = ConnectionTestResult.ConnectionError;

            // Only the exact empty string is rejected here; every other address goes straight into
            // the request.
            if (serverAddress == string.Empty)
            {
                return ConnectionTestResult.EmptyServerAddress;
            }

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // A 10-second limit applies; when it expires HttpClient throws, and the catch
                    // below maps that to ServerNotFound.
                    client.Timeout = new TimeSpan(0, 0, 10);
                    HttpResponseMessage response = await client.GetAsync(serverAddress + "/Server/ConnectionTest");
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // The body must be a flat JSON object with string values, for example
                        // {"testResult":"true"}.
                        var content = await response.Content.ReadAsAsync<Dictionary<string, string>>();
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            if (content.ContainsKey("testResult"))
                            {
                                bool flg = false;
                                // bool.TryParse accepts true or false in any letter case; any
                                // other text leaves result at ConnectionError.
                                if (bool.TryParse(content["testResult"], out flg))
                                {
                                    if (flg)
                                    {
                                        result = ConnectionTestResult.Success;
                                    }
                                    else
                                    {
                                        result = ConnectionTestResult.ConnectionError;
                                    }
                                }
                            }
	                    }
                    }
                    else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        // A 503 reply is reported the same way as an unreachable server.
                        result = ConnectionTestResult.ServerNotFound;
                    }
                    else
                    {
                        result = ConnectionTestResult.ConnectionError;
                    }
                }
                catch(Exception e)
                {
                    App.appController.logController.logger.Error("0", e);
                    // Any exception, whether a network failure, a timeout or an unreadable body,
                    // reports ServerNotFound.
                    result = ConnectionTestResult.ServerNotFound;
                }
            }

            return result;
        }

        /// <summary>
        /// Carries a result code for one monitor-config command. doWorkMonitorConfig throws it to
        /// stop applying that command, then catches it and copies the code into
        /// CommandResult.errors.
        /// </summary>
        private class RemoteCommandException : Exception
        {
            private string _code;

            public string code { get => _code; set => _code = value; }

            public RemoteCommandException(string value)
            {
                code = value;
            }
        }

        /// <summary>
        /// Posts the Computer snapshot as JSON to {serverAddress}/Server/SendComputer. It returns
        /// true only for a 200 reply that carries at least one command, and that list then replaces
        /// _commands. An empty address, any other status code, a null or empty list, or an
        /// exception all return false.
        /// </summary>
        public async Task<bool> sendComputer(string serverAddress, Models.Server.Computer computer)
        {
            if (serverAddress == string.Empty)
            {
                return false;
            }

	        try {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.Timeout = new TimeSpan(0, 0, 10);
                    System.Net.Http.HttpResponseMessage response = await client.PostAsJsonAsync(serverAddress + "/Server/SendComputer", computer);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        logger.Info("SendComputer request OK.");
                        var content = await response.Content.ReadAsAsync<List<Models.Server.Command>>();
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            logger.Info("SendComputer response OK.");
                            App.appController.logController.logger.Debug(JsonConvert.SerializeObject(content, Newtonsoft.Json.Formatting.Indented));
                            if (logger.IsDebugEnabled)
                            {
                                logger.Debug(JsonConvert.SerializeObject(content, Newtonsoft.Json.Formatting.Indented));
                            }
                            // A 200 reply with no commands returns false, so doWork's poll
                            // continuation logs an error and queues nothing in that case.
                            if (content != null && content.Count > 0)
                            {
                                _commands.Clear();
                                // The reply's list object becomes _commands, and the cleared old
                                // list is dropped.
                                _commands = content;
                                return true;
                            }
                        }
                    }
                }
	        }
	        catch(Exception e)
	        {
		        // Failures are logged and returned as false rather than rethrown, so the
		        // ContinueWith callers in doWork see a false result, not a faulted task.
		        App.appController.logController.logger.Error("0", e);
	        }

            return false;
        }

        /// <summary>
        /// Requests an immediate poll: the next doWork that reaches the poll branch sends, however
        /// little time has passed since the last send.
        /// </summary>
        public void onOK()
        {
            App.appController.logController.logger.Debug("oneShot");
            _oneShot = true;
        }

        /// <summary>
        /// Drives one step of the sync cycle and does nothing while the main window or the settings
        /// view is showing. Otherwise, under the monitor lock, it applies any queued commands and
        /// reports their results, or polls when a poll is due. Queued commands come only from an
        /// earlier poll's continuation, so a server command takes effect no sooner than the first
        /// doWork call after its reply arrives.
        /// </summary>
        public void doWork()
        {
            // Returning here leaves the queues and timers untouched, so pending commands wait
            // until both views are closed.
            if (App.appController.windowController.isMainWindowVisible() || App.appController.windowController.isSetting())
            {
                return;
            }

            // Held for the whole call, so the queue handling, the monitor reads in
            // generateComputer and the writes in doWorkMonitorConfig do not overlap other code
            // holding this lock; the ContinueWith callbacks below do not take it.
            lock (App.appController.monitorController.lockObject)
            {
                // Apply branch: taken whenever anything is queued, and no timed poll happens on
                // such a call.
                if (_reports[ReportType.AppConfig] != null || _monitorConfigReports.Count() > 0)
                {
                    List<Models.Server.CommandResult> remoteCommandResults = new List<Models.Server.CommandResult>();

                    if (_reports[ReportType.AppConfig] != null)
                    {
                        App.appController.logController.logger.Debug("doWork AppConfig");

                        // With the server connection disabled, the queued config is discarded
                        // below without producing any result.
                        if (App.appController.settingController.serverSettingsConfig.serverConnectionEnabled)
                        {
                            Models.Server.Command command = _reports[ReportType.AppConfig].command;

                            if (command != null)
                            {
                                // The result starts as failed and becomes true only after every
                                // apply step below has succeeded.
                                Models.Server.CommandResult commandResult = new Models.Server.CommandResult(command);
                                commandResult.result = false;

                                if (command.appConfig.autoColorModeRegisteredApps != null)
                                {
                                    Dictionary<string, int> newAutoColorModeRegisteredApps = new Dictionary<string, int>();

                                    foreach (KeyValuePair<string, int> entry in command.appConfig.autoColorModeRegisteredApps)
                                    {
                                        string k = entry.Key;
                                        int v = entry.Value;

                                        // Keys shorter than two characters are dropped, so
                                        // {"notepad.exe": 1, "x": 2} becomes {"Notepad.exe": 1};
                                        // when two keys differ only in the case of their first
                                        // letter, the later one in enumeration order wins.
                                        if (k.Count() >= 2)
                                        {
                                            // 先頭の1文字を大文字に変換
                                            string new_key = k.Substring(0, 1).ToUpper() + k.Substring(1);
                                            // ディクショナリに新しいエントリを追加
                                            newAutoColorModeRegisteredApps[new_key] = v;
                                        }
                                    }

                                    // The command's own config is rewritten in place, so the
                                    // merged and saved config carries the normalized keys.
                                    command.appConfig.autoColorModeRegisteredApps = newAutoColorModeRegisteredApps;
                                }

                                Models.Server.AppConfig currentAppConfig = null;
                                Models.Server.AppConfig newAppConfig = null;
                                // Reads the currently stored app config; null means there is
                                // nothing to merge into.
                                SettingController.deserializeAppConfig(out newAppConfig);

                                if (newAppConfig != null)
                                {
                                    // Stored settings are combined with the server's values
                                    // through merge; with no stored config, the server's config is
                                    // saved as it came.
                                    currentAppConfig = newAppConfig.merge(command.appConfig);
                                }
                                else
                                {
                                    currentAppConfig = command.appConfig;
                                }

                                bool failedApplyAppConfig = false;
                                bool failedApplyPowerTimer = false;
                                bool failedApplyHotkey = false;

                                // Everything else is applied only after the merged config has been
                                // written, so a failed write skips the timer, shortcut, circadian
                                // and hotkey steps and reports only code 1.
                                if (SettingController.serializeAppConfig(currentAppConfig))
                                {
                                    App.appController.settingController.deserialize(false);

                                    // Power timers are applied only when all three values are
                                    // present; a partial set is ignored and causes no error.
                                    if (command.appConfig.monitorOffTimer != null && command.appConfig.lockTimer != null && command.appConfig.sleepTimer != null)
                                    {
                                        // The nullable values are cast to uint for
                                        // powerController.setTimers, and a false return from it
                                        // marks failure code 2.
                                        uint power = (uint)command.appConfig.monitorOffTimer;
                                        uint lockPC = (uint)command.appConfig.lockTimer;
                                        uint sleepPC = (uint)command.appConfig.sleepTimer;

                                        if(App.appController.powerController.setTimers(power, lockPC, sleepPC) == false)
                                        {
                                            failedApplyPowerTimer = true;
                                        }
                                    }

                                    // The desktop shortcut is updated only when the server sent
                                    // the flag, and the flag's value is passed through.
                                    if (command.appConfig.monitorOffDesktopShortcut != null) App.appController.powerController.updateDesktopShortcut((bool)command.appConfig.monitorOffDesktopShortcut);
                                    // Only the presence of circadianEnabled is checked; the
                                    // circadian controller is then asked to add a report with
                                    // argument false, and the flag's value is not read here.
                                    if (command.appConfig.circadianEnabled != null) App.appController.circadianController.addCircadianReport(false);
                
                                    if (command.appConfig.hotkeyEnabled != null)
                                    {
                                        try
                                        {
                                            // Dispatcher.Invoke runs the hotkey reset on the dummy
                                            // window's dispatcher thread and blocks this thread,
                                            // which still holds the monitor lock, until it
                                            // finishes; an exception thrown there surfaces here
                                            // and becomes code 3.
                                            App.appController.dummyWindow.Dispatcher.Invoke(delegate ()
                                            {
                                                App.appController.logController.logger.Debug("Hotkey Invoke start");
                                                App.appController.dummyWindow.ResetRegisteredHotkey();
                                                App.appController.logController.logger.Debug("Hotkey Invoke end");
                                            });
                                        }
                                        catch (Exception e)
                                        {
                                            failedApplyHotkey = true;

                                            App.appController.logController.logger.Error(e);
                                        }
                                    }
                                }
                                else
                                {
                                    failedApplyAppConfig = true;
                                }

                                // Error codes are collected in a fixed order: 1 for the config
                                // write, 2 for the power timers and 3 for hotkeys. For example, a
                                // timer failure together with a hotkey failure gives 2 followed by
                                // 3.
                                if (failedApplyAppConfig || failedApplyPowerTimer || failedApplyHotkey)
                                {
                                    List<string> errors = new List<string>();

                                    if (failedApplyAppConfig)
                                    {
                                        errors.Add("1");
                                    }

                                    if (failedApplyPowerTimer)
                                    {
                                        errors.Add("2");
                                    }

                                    if (failedApplyHotkey)
                                    {
                                        errors.Add("3");
                                    }

                                    commandResult.errors = errors;
                                    commandResult.result = false;
                                }
                                else
                                {
                                    commandResult.result = true;
                                }

                                remoteCommandResults.Add(commandResult);
                            }
                        }

                        // The slot is cleared whether or not a result was produced, so each
                        // app-config command is attempted only once.
                        _reports[ReportType.AppConfig] = null;
                    }

                    if (_monitorConfigReports != null && _monitorConfigReports.Count() > 0)
                    {
                        try
                        {
                            // Appends one CommandResult per queued monitor command to the same
                            // list that holds the app-config result.
                            doWorkMonitorConfig(remoteCommandResults);
                        }
                        finally
                        {
                            // Clearing in finally empties the queue even if applying throws or the
                            // connection is disabled, so no queued command is attempted twice.
                            _monitorConfigReports.Clear();
                        }
                    }

                    // At most one post is in flight: while an earlier post is unfinished, this
                    // call builds and sends no snapshot.
                    if (_gotResponse)
                    {
                        _gotResponse = false;
                        // This snapshot carries the command results, and generateComputer re-reads
                        // the monitor values, so it reflects the settings just applied.
                        var computer = generateComputer(remoteCommandResults);
                        logger.Debug(JsonConvert.SerializeObject(computer, Newtonsoft.Json.Formatting.Indented));
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug(JsonConvert.SerializeObject(computer, Newtonsoft.Json.Formatting.Indented));
                        }
                        // The post is not awaited: it runs in the background while doWork returns
                        // and the lock is released. Its continuation only reopens _gotResponse and
                        // logs; commands in this reply are stored in _commands but are not queued
                        // here.
                        App.appController.serverSettingsController.sendComputer(App.appController.settingController.serverSettingsConfig.serverAddress, computer)
                            .ContinueWith(task =>
                                {
                                    _gotResponse = true;

                                    if (task.IsFaulted || task.Result == false)
                                    {
                                        App.appController.logController.logger.Error("0");
                                    }
                                });
                    }
                }
                else if (App.appController.settingController.serverSettingsConfig.serverConnectionEnabled)
                {
                    App.appController.logController.logger.Debug("completeFindingMonitors: " + App.appController.monitorController.completeFindingMonitors);
                    // Polling waits until monitor discovery has completed, so the first snapshot
                    // already lists the monitors.
                    if (!App.appController.monitorController.completeFindingMonitors)
                    {
                        return;
                    }

                    // If the clock moved back and the last send seems to lie in the future, the
                    // timer restarts from now instead of waiting out the gap.
                    if (_previousSendDateTime > DateTime.Now.Ticks)
                    {
                        _previousSendDateTime = DateTime.Now.Ticks;
                    }

                    // A poll is due when oneShot is set or _interval seconds have passed. With the
                    // default 120, the threshold is 120 × 10,000,000 = 1,200,000,000 ticks; with
                    // _previousSendDateTime still 0, the first check after init is due.
                    if (_oneShot || ((DateTime.Now.Ticks - _previousSendDateTime) >= TimeSpan.TicksPerSecond * _interval))
                    {
                        App.appController.logController.logger.Debug("doWork Polling: " + _oneShot.ToString() + ", " + (DateTime.Now.Ticks - _previousSendDateTime).ToString());

                        // oneShot is used up here even when a pending post keeps this call from
                        // sending below.
                        _oneShot = false;
                        if (_gotResponse)
                        {
                            _gotResponse = false;
                            // Polling snapshot built without command results, so its
                            // commandResults field is null.
                            var computer = generateComputer();
                            App.appController.logController.logger.Debug(JsonConvert.SerializeObject(computer, Newtonsoft.Json.Formatting.Indented));
                            if (logger.IsDebugEnabled)
                            {
                                logger.Debug(JsonConvert.SerializeObject(computer, Newtonsoft.Json.Formatting.Indented));
                            }

                            App.appController.serverSettingsController.sendComputer(App.appController.settingController.serverSettingsConfig.serverAddress, computer)
                                .ContinueWith(task =>
                                    {
                                        _gotResponse = true;

                                        // Commands are dispatched only when the post returned
                                        // true, which requires a non-empty command list; each
                                        // entry is handled by its numeric commandType, and unknown
                                        // types are ignored.
                                        if (!task.IsFaulted && task.Result)
                                        {
                                            foreach (var cmd in _commands)
                                            {
                                                switch((int)cmd.commandType)
                                                {
                                                    case 1:
                                                        // Type 1 replaces the poll interval; with a value of
                                                        // 0 every later elapsed-time check is due, so each
                                                        // eligible doWork would poll.
                                                        if (cmd.interval != null && cmd.interval != _interval)
                                                        {
                                                            _interval = (uint)cmd.interval;
                                                        }
                                                        break;
                                                    case 2:
                                                        if (cmd.appConfig != null)
                                                        {
                                                            Report report = new Report();
                                                            report.command = cmd;
                                                            // Only one app-config command is kept; if a reply
                                                            // holds several, the last one wins.
                                                            _reports[ReportType.AppConfig] = report;
                                                            App.appController.logController.logger.Debug("Report AppConfig");
                                                        }
                                                        break;
                                                    
                                                    case 3:
                                                        if (cmd.monitorConfig != null)
                                                        {
                                                            // Every monitor command is kept and later applied in
                                                            // the order of the reply.
                                                            _monitorConfigReports.Add(cmd);
                                                            App.appController.logController.logger.Debug("Report MonitorConfig");
                                                        }
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            App.appController.logController.logger.Error("1");
                                        }
                                    });
                        }

                        // The timestamp moves forward even when no post started because one was
                        // still pending, so the next due time counts from now.
                        _previousSendDateTime = DateTime.Now.Ticks;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the snapshot sent to the server: per-monitor state, the stored app config, PC
        /// details and, when given, command results. It first refreshes the monitor controller's
        /// eco, usage-time and key-lock values, so that the monitor entries read current data.
        /// </summary>
        private Models.Server.Computer generateComputer(List<Models.Server.CommandResult> commandResults = null)
        {
App.appController.logController.logger.Debug("start");

            Models.Server.Computer computer = new Models.Server.Computer();
            List<Models.Server.Monitor> monitors = new List<Models.Server.Monitor>();

            // These refreshes must run before the loop, which reads usageTime, keyLock and related
            // model fields.
            App.appController.monitorController.updateCurrentEcos();
            App.appController.monitorController.updateCurrentUsageTime();
            App.appController.monitorController.updateCurrentKeyLock();

            foreach (Models.Monitor model in App.appController.monitorController.monitors.Values)
            {
                var monitor = new Models.Server.Monitor();
                // Identity, signal and support flags are reported for every monitor; the detailed
                // fields below are filled only for monitors that are both USB-connected and
                // supported, and otherwise keep their defaults.
                monitor.model = model.simplifiedProduct;
                monitor.serial = model.serial;
                monitor.manufacturer = model.manufacturerId;
                monitor.primary = model.primary;
                monitor.signalReceived = model.signal;
                monitor.usbConnected = model.usb;
                monitor.supported = model.supported;

                if (model.usb && model.supported)
                {
                    monitor.usageTime = (int)model.usageTime;
                    monitor.keyLock = (int)model.keyLock;

                    // Power delivery Normal maps to 0 and High to 1; any other value, including
                    // Unsupported, leaves the field unset.
                    if (model.usbPowerDelivery > MonitorCapability.USBPowerDeliveryType.Unsupported)
                    {
                        switch (model.usbPowerDelivery)
                        {
                            case MonitorCapability.USBPowerDeliveryType.Normal:
                                monitor.usbPowerDelivery = 0;
                                break;
                            case MonitorCapability.USBPowerDeliveryType.High:
                                monitor.usbPowerDelivery = 1;
                                break;
                            default:
                                break;
                        }
                    }

                    // Eco features are reported only when they are supported and were read
                    // successfully. If both are available, both are sent; if only auto EcoView is
                    // supported, only it is sent; if only EcoView Sense is supported, only it is
                    // sent. When both are supported but either read failed, none of the three
                    // branches matches and neither is reported.
                    if (model.supportedAutoEcoView && model.isSucceededGetAutoEcoView && model.supportedEcoViewSense && model.isSucceededGetEcoViewSense)
                    {
                        monitor.autoEcoView = model.autoEcoViewSettings.isAutoEcoViewEnabled;
                        // The six curve points are sent only while auto EcoView is on; a null flag
                        // counts as off.
                        if (model.autoEcoViewSettings.isAutoEcoViewEnabled.GetValueOrDefault())
                        {
                            monitor.autoEcoViewMaxPointBrightness = (int?)model.autoEcoViewSettings.maxPointBrightness;
                            monitor.autoEcoViewMaxPointAmbientLightLevel = (int?)model.autoEcoViewSettings.maxPointAmbientLightLevel;
                            monitor.autoEcoViewMinPointBrightness = (int?)model.autoEcoViewSettings.minPointBrightness;
                            monitor.autoEcoViewMinPointAmbientLightLevel = (int?)model.autoEcoViewSettings.minPointAmbientLightLevel;
                            monitor.autoEcoViewInflectionPointBrightness = (int?)model.autoEcoViewSettings.inflectionPointBrightness;
                            monitor.autoEcoViewInflectionPointAmbientLight = (int?)model.autoEcoViewSettings.inflectionPointAmbientLight;
                        }

                        monitor.ecoViewSense = model.ecoViewSense;
                        // Sensitivity and time are sent only while EcoView Sense is on.
                        if ((bool)model.ecoViewSense)
                        {
                            monitor.ecoViewSenseSensitivity = (int?)model.ecoViewSenseSensitivity;
                            monitor.ecoViewSenseTime = (int?)model.ecoViewSenseTime;
                        }
                    }
                    else if (model.supportedAutoEcoView && model.isSucceededGetAutoEcoView && !model.supportedEcoViewSense)
                    {
                        monitor.autoEcoView = model.autoEcoViewSettings.isAutoEcoViewEnabled;
                        if (model.autoEcoViewSettings.isAutoEcoViewEnabled.GetValueOrDefault())
                        {
                            monitor.autoEcoViewMaxPointBrightness = (int?)model.autoEcoViewSettings.maxPointBrightness;
                            monitor.autoEcoViewMaxPointAmbientLightLevel = (int?)model.autoEcoViewSettings.maxPointAmbientLightLevel;
                            monitor.autoEcoViewMinPointBrightness = (int?)model.autoEcoViewSettings.minPointBrightness;
                            monitor.autoEcoViewMinPointAmbientLightLevel = (int?)model.autoEcoViewSettings.minPointAmbientLightLevel;
                            monitor.autoEcoViewInflectionPointBrightness = (int?)model.autoEcoViewSettings.inflectionPointBrightness;
                            monitor.autoEcoViewInflectionPointAmbientLight = (int?)model.autoEcoViewSettings.inflectionPointAmbientLight;
                        }
                    }
                    else if (!model.supportedAutoEcoView && model.supportedEcoViewSense && model.isSucceededGetEcoViewSense)
                    {
                        monitor.ecoViewSense = model.ecoViewSense;
                        if ((bool)model.ecoViewSense)
                        {
                            monitor.ecoViewSenseSensitivity = (int?)model.ecoViewSenseSensitivity;
                            monitor.ecoViewSenseTime = (int?)model.ecoViewSenseTime;
                        }
                    }

                    if (model.supportedEcoViewOptimizer && model.isSucceededGetEcoViewOptimizer)
                    {
                        monitor.ecoViewOptimizer = model.ecoViewOptimizer;
                    }

                    // getColors returns a tuple of color mode, brightness, contrast, temperature,
                    // gamma and ambient light; a null tuple leaves all of these unset.
                    var colors = App.appController.monitorController.getColors(model.serial, model.product);
                    if (colors != null)
                    {
                        uint colorMode = colors.Item1;
                        double brightness = colors.Item2;
                        double contrast = colors.Item3;
                        uint temperature = colors.Item4;
                        double gamma = colors.Item5;
                        uint ambientLight = colors.Item6;
                        monitor.colorMode = (int?)colorMode;
                        // Brightness and contrast arrive as fractions and become percents,
                        // truncated by the decimal-to-int cast; for example, 0.756 gives 75.6 and
                        // then 75.
                        monitor.brightness = (int?)(decimal)(brightness * 100);
                        monitor.contrast = (int?)(decimal)(contrast * 100);
                        monitor.temperature = (int?)temperature;
                        // A positive gamma is rounded half up to hundredths: a stored 2.199999
                        // becomes 2.204999 × 100 = 220.4999 and then 220. Zero or negative values
                        // are sent unscaled, and doWorkMonitorConfig reverses this by dividing
                        // only positive values by 100.
                        if (gamma > 0)
                        {
                            monitor.gamma = (int?)(decimal)((gamma + 0.005) * 100);
                        }
                        else
                        {
                            monitor.gamma = (int?)gamma;
                        }
                        monitor.ambientLight = (int?)ambientLight;
                    }

                    // Without a brightness value, the color and eco flags are blanked, while the
                    // usage time, key lock, power delivery, optimizer, curve-point and sense
                    // detail fields keep what was set above.
                    var brightnessLimit = App.appController.monitorController.getBrightness(model.serial, model.product);
                    if (!brightnessLimit.HasValue)
                    {
                        monitor.autoEcoView = null;
                        monitor.ecoViewSense = null;
                        monitor.colorMode = null;
                        monitor.brightness = null;
                        monitor.contrast = null;
                        monitor.temperature = null;
                        monitor.gamma = null;
                        monitor.ambientLight = null;
                    }
                }

                monitors.Add(monitor);
            }

            Models.Server.AppConfig appConfig = null;
            // Reads the stored app config for the snapshot; it may remain null.
            SettingController.deserializeAppConfig(out appConfig);

            // pcInfo is taken before the getPcInfo call below, and the computer fields are copied
            // from this same reference after that call.
            var pcInfo = App.appController.pcController.pc;

            if (pcInfo.department == string.Empty && pcInfo.user != null && !pcInfo.user.StartsWith(pcInfo.name + "\\"))
            {
                App.appController.logController.logger.Debug("getPcInfo activeDirectory is true");
                App.appController.pcController.getPcInfo(true);
            }
            else
            {
                App.appController.logController.logger.Debug("getPcInfo activeDirectory is false");
                App.appController.pcController.getPcInfo(false);
            }

            computer.name = pcInfo.name;
            computer.operatingSystem = pcInfo.os;
            computer.architecture = pcInfo.architecture;
            computer.partOfDomain = pcInfo.partOfDomain;
            computer.domain = pcInfo.domain;
            computer.manufacturer = pcInfo.manufacturer;
            computer.model = pcInfo.model;
            computer.serial = pcInfo.serial;
            computer.ipAddress = pcInfo.ipAddress;
            computer.ipv6Address = pcInfo.ipv6Address;
            computer.macAddress = pcInfo.macAddress;
            // Login state is sent as its integer enum value, and monitor power is true only for
            // SignalStatus.On.
            computer.computerStatus = (int)pcInfo.login;
            computer.monitorPowerStatus = pcInfo.signal == Pc.SignalStatus.On ? true : false;
            // Version of the executing assembly, formatted as major.minor.build.revision.
            computer.appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            computer.appConfig = appConfig;
            computer.user = pcInfo.user;
            computer.department = pcInfo.department;
            computer.timeZone = pcInfo.timeZone;
            computer.language = pcInfo.language;
            computer.hibernationSleep = pcInfo.hibernationSleep;
            computer.screenSaver = pcInfo.screenSaver;
            computer.screenSaverPassword = pcInfo.screenSaverPassword;
            computer.sleepPassword = pcInfo.sleepPassword;
            // The timer second values are cast to int for the payload.
            computer.monitorOffTimer = (int)pcInfo.powerOffSeconds;
            computer.lockTimer = (int)pcInfo.lockPcSeconds;
            computer.sleepTimer = (int)pcInfo.sleepPcSeconds;
            computer.monitors = monitors;
            // Null on the polling path; the apply path passes its results list.
            computer.commandResults = commandResults;

App.appController.logController.logger.Debug("end");

            return computer;
        }

        /// <summary>
        /// Applies each queued monitor-config command to its monitor and records exactly one
        /// CommandResult per command in commandResults. Within a command, settings are applied in a
        /// fixed order. An unsupported or invalid setting adds an info code and processing
        /// continues, while a failed device call throws RemoteCommandException and skips the rest
        /// of that command. Settings applied before such a failure stay in effect.
        /// </summary>
        private void doWorkMonitorConfig(List<Models.Server.CommandResult> commandResults)
        {
            App.appController.logController.logger.Debug("doWork MonitorConfig");

            // With the connection disabled, no results are added, and the caller still clears the
            // queue.
            if(App.appController.settingController.serverSettingsConfig.serverConnectionEnabled == false)
            {
                return;
            }

            foreach(var command in _monitorConfigReports)
            {
                Models.Server.CommandResult commandResult = new Models.Server.CommandResult(command);
                // The result stays true unless an error code is recorded; info codes alone do not
                // make it fail.
                commandResult.result = true;
                Models.Server.Monitor config = command.monitorConfig;
                System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> infos = new System.Collections.Generic.List<string>();
                // The monitor's contrast step count, taken from its color capabilities and used to
                // convert the server's contrast percent.
                uint contrastStep = 0;

                try
                {
                    {
                        // The server identifies a monitor by serial plus simplified product name.
                        // On a match, config.model is switched to the full product name that every
                        // native call below uses; with no match, the command fails with code 1100.
                        Models.Monitor controlledMonitor = App.appController.monitorController.supportedMonitorList().Where(m => m.serial == config.serial && m.simplifiedProduct == config.model).FirstOrDefault();
                        if (controlledMonitor != null)
                        {
                            config.model = controlledMonitor.product;
                            contrastStep = controlledMonitor.color.maxContrast;
                        }
                        else
                        {
                            throw new RemoteCommandException("1100");
                        }
                    }

                    // A monitor that is off or whose signal is unknown fails with code 1000 before
                    // anything is changed.
                    if (!App.appController.monitorController.isPowerOnAndSignalNotUnknown(config.serial, config.model))
                    {
                        throw new RemoteCommandException("1000");
                    }

                    // The on-screen display is hidden before any setting is written.
                    App.appController.monitorController.hideOsd(config.serial, config.model);

                    // Color mode goes first because the mode read back below decides which later
                    // functions count as supported.
                    if (config.colorMode != null)
                    {
                        NativeMethods.EmCtrlFineContrast fineContrast = (NativeMethods.EmCtrlFineContrast)(uint)config.colorMode;

                        // An unsupported fine contrast or color mode gives code 1001, and a failed
                        // set gives 1101.
                        if (NativeMethods.EmCtrlSupportedFineContrast(config.serial, config.model) && App.appController.monitorController.isSupportedColorMode(config.serial, config.model, (uint)fineContrast))
                        {
                            if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetFineContrast(config.serial, config.model, fineContrast)) == false)
                            {
                                throw new RemoteCommandException("1101");
                            }
                        }
                        else
                        {
                            throw new RemoteCommandException("1001");
                        }
                    }

                    uint? tmp;
                    // Reads the mode now in effect, after any change above; null fails the command
                    // with 1102.
                    tmp = App.appController.monitorController.getColorMode(config.serial, config.model);

                    if (tmp == null)
                    {
                        throw new RemoteCommandException("1102");
                    }

                    NativeMethods.EmCtrlFineContrast fineContrastMode = (NativeMethods.EmCtrlFineContrast)tmp;

                    // Each feature below is checked for support both by the monitor and by the
                    // current color mode; if either check fails, an info code is added and
                    // processing goes on.
                    if (config.autoEcoView != null)
                    {
                        if (NativeMethods.EmCtrlSupportedBrightRegulator(config.serial, config.model) && NativeMethods.EmCtrlSupportedFCFunctionExtension(config.serial, config.model, fineContrastMode, NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_AUTO_ECOVIEW))
                        {
                            if (App.appController.monitorController.setAutoEcoView(config.serial, config.model, (bool)config.autoEcoView) == false)
                            {
                                throw new RemoteCommandException("1103");
                            }
                        }
                        else
                        {
                            infos.Add("101");
                        }
                    }

                    // Curve points are all-or-nothing: the presence of any one of them triggers
                    // validation.
                    if (config.autoEcoViewMaxPointBrightness != null || config.autoEcoViewMaxPointAmbientLightLevel != null || config.autoEcoViewMinPointBrightness != null || config.autoEcoViewMinPointAmbientLightLevel != null || config.autoEcoViewInflectionPointBrightness != null || config.autoEcoViewInflectionPointAmbientLight != null)
                    {
                        // All six points are required, and brightness must run max ≥ inflection ≥
                        // min ≥ 0, with inflection ambient light ≥ 0. For example, 100/60/20
                        // passes, while a min of 70 above an inflection of 60 adds info 201 and
                        // skips the curve.
                        if (config.autoEcoViewMaxPointBrightness != null && config.autoEcoViewMaxPointAmbientLightLevel != null && config.autoEcoViewMinPointBrightness != null && config.autoEcoViewMinPointAmbientLightLevel != null && config.autoEcoViewInflectionPointBrightness != null && config.autoEcoViewInflectionPointAmbientLight != null && config.autoEcoViewMaxPointBrightness >= config.autoEcoViewInflectionPointBrightness && config.autoEcoViewInflectionPointBrightness >= config.autoEcoViewMinPointBrightness && config.autoEcoViewMinPointBrightness >= 0 && config.autoEcoViewInflectionPointAmbientLight >= 0)
                        {
                            if (NativeMethods.EmCtrlSupportedAutoEcoViewSettings(config.serial, config.model) && NativeMethods.EmCtrlSupportedFCFunctionExtension(config.serial, config.model, fineContrastMode, NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_AUTO_ECOVIEW))
                            {
                                NativeMethods.EmCtrlAutoEcoViewSettings autoEcoViewSettings = new NativeMethods.EmCtrlAutoEcoViewSettings();

                                autoEcoViewSettings.maxPointBrightness = (ushort)config.autoEcoViewMaxPointBrightness;
                                autoEcoViewSettings.maxPointAmbientLightLevel = (NativeMethods.EmCtrlAutoEcoViewAmbientLightLevel)(uint)config.autoEcoViewMaxPointAmbientLightLevel;
                                autoEcoViewSettings.minPointBrightness = (ushort)config.autoEcoViewMinPointBrightness;
                                autoEcoViewSettings.minPointAmbientLightLevel = (NativeMethods.EmCtrlAutoEcoViewAmbientLightLevel)(uint)config.autoEcoViewMinPointAmbientLightLevel;
                                autoEcoViewSettings.inflectionPointBrightness = (ushort)config.autoEcoViewInflectionPointBrightness;
                                autoEcoViewSettings.inflectionPointAmbientLight = (ushort)config.autoEcoViewInflectionPointAmbientLight;

                                if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetAutoEcoViewSettings(config.serial, config.model, autoEcoViewSettings)) == false)
                                {
                                    throw new RemoteCommandException("1104");
                                }
                            }
                            else
                            {
                                infos.Add("102");
                            }
                        }
                        else
                        {
                            infos.Add("201");
                        }
                    }

                    if (config.ecoViewSense != null)
                    {
                        if (NativeMethods.EmCtrlSupportedEcoViewSense(config.serial, config.model) && NativeMethods.EmCtrlSupportedFCFunctionExtension(config.serial, config.model, fineContrastMode, NativeMethods.EmCtrlFCFunction.EXTENSION_ECOVIEW_SENSE))
                        {
                            if (App.appController.monitorController.setEcoViewSense(config.serial, config.model, (bool)config.ecoViewSense) == false)
                            {
                                throw new RemoteCommandException("1105");
                            }
                        }
                        else
                        {
                            infos.Add("103");
                        }
                    }

                    // Time and sensitivity must be sent together; only one of them adds info 202.
                    if (config.ecoViewSenseTime != null || config.ecoViewSenseSensitivity != null)
                    {
                        if (config.ecoViewSenseTime != null && config.ecoViewSenseSensitivity != null)
                        {
                            if (NativeMethods.EmCtrlSupportedEcoViewSenseTimeIndex(config.serial, config.model) && NativeMethods.EmCtrlSupportedEcoViewSenseSensitivity(config.serial, config.model) && NativeMethods.EmCtrlSupportedFCFunctionExtension(config.serial, config.model, fineContrastMode, NativeMethods.EmCtrlFCFunction.EXTENSION_ECOVIEW_SENSE))
                            {
                                NativeMethods.EmCtrlEcoViewSenseTimeIndex time = (NativeMethods.EmCtrlEcoViewSenseTimeIndex)(uint)config.ecoViewSenseTime;
                                NativeMethods.EmCtrlEcoViewSenseSensitivity sensitivity = (NativeMethods.EmCtrlEcoViewSenseSensitivity)(uint)config.ecoViewSenseSensitivity;
                                // Both values are set, then saved with the EcoView Sense save
                                // parameter, and a failure of either set or of the save gives
                                // 1106. If setting the time fails, sensitivity is not attempted;
                                // if sensitivity fails, the new time stays in place.
                                if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetEcoViewSenseTimeIndex(config.serial, config.model, time)) && Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetEcoViewSenseSensitivity(config.serial, config.model, sensitivity)))
                                {
                                    if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSave(config.serial, config.model, NativeMethods.EmCtrlSaveParameter.EMC_SAVE_ECOVIEWSENSE_SETTING)) == false)
                                    {
                                        throw new RemoteCommandException("1106");
                                    }
                                }
                                else
                                {
                                   throw new RemoteCommandException("1106");
                                }
                            }
                            else
                            {
                                infos.Add("104");
                            }
                        }
                        else
                        {
                            infos.Add("202");
                        }
                    }

                    if (config.ecoViewOptimizer != null)
                    {
                        if (NativeMethods.EmCtrlSupportedEcoViewOptimizer(config.serial, config.model) && NativeMethods.EmCtrlSupportedFCFunctionExtension(config.serial, config.model, fineContrastMode, NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_ECOVIEW_OPTIMIZER2))
                        {
                            if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetEcoViewOptimizerEnable(config.serial, config.model, (bool)config.ecoViewOptimizer)) == false)
                            {
                                throw new RemoteCommandException("1107");
                            }
                        }
                        else
                        {
                            infos.Add("105");
                        }
                    }

                    if (config.keyLock != null)
                    {
                        // Key lock needs only monitor support, with no color-mode check;
                        // unsupported adds info 106.
                        if (NativeMethods.EmCtrlSupportedKeyLockSetting(config.serial, config.model))
                        {
                            NativeMethods.EmCtrlKeyLockState keyLock = (NativeMethods.EmCtrlKeyLockState)(uint)config.keyLock;
                            if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetKeyLockState(config.serial, config.model, keyLock)) == false)
                            {
                                throw new RemoteCommandException("1108");
                            }
                        }
                        else
                        {
                            infos.Add("106");
                        }
                    }
                    if (config.brightness != null)
                    {
                        if (NativeMethods.EmCtrlSupportedBrightness(config.serial, config.model) && NativeMethods.EmCtrlSupportedFCFunctionExtension(config.serial, config.model, fineContrastMode, NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_BRIGHTNESS))
                        {
                            // Brightness is set only while auto EcoView is off, as read after any
                            // autoEcoView change earlier in this command, so a single command can
                            // turn auto EcoView off and set brightness; otherwise info 107 is
                            // added.
                            if (App.appController.monitorController.getAutoEcoView(config.serial, config.model) == false)
                            {
                                // Server percent to fraction, so 75 becomes 0.75.
                                double brightness = (double)config.brightness / 100.0;
                                if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetBrightnessForPercentage(config.serial, config.model, brightness)) == false)
                                {
                                    throw new RemoteCommandException("1109");
                                }
                            }
                            else
                            {
                                infos.Add("107");
                            }
                        }
                        else
                        {
                            infos.Add("108");
                        }
                    }
                    if (config.contrast != null)
                    {
                        if (NativeMethods.EmCtrlSupportedContrast(config.serial, config.model) && NativeMethods.EmCtrlSupportedFCFunctionExtension(config.serial, config.model, fineContrastMode, NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_CONTRAST))
                        {
                            // The percent is scaled to the monitor's contrast steps and rounded
                            // up: 50 percent with a step count of 255 gives 50 × 255 / 100 =
                            // 127.5, which becomes 128.
                            uint contrast = (uint)Math.Ceiling((decimal)(((int)config.contrast * contrastStep) / 100.0));
                            if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetContrastForStep(config.serial, config.model, contrast)) == false)
                            {
                                throw new RemoteCommandException("1110");
                            }
                        }
                        else
                        {
                            infos.Add("109");
                        }
                    }
                    if (config.temperature != null)
                    {
                        if (NativeMethods.EmCtrlSupportedColorTemperature(config.serial, config.model) && NativeMethods.EmCtrlSupportedFCFunctionExtension(config.serial, config.model, fineContrastMode, NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_COLORTEMP))
                        {
                            // The temperature is passed on exactly as received.
                            if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetColorTemperature(config.serial, config.model, (uint)config.temperature)) == false)
                            {
                                throw new RemoteCommandException("1111");
                            }
                        }
                        else
                        {
                            infos.Add("110");
                        }
                    }
                    if (config.gamma != null)
                    {
                        if (NativeMethods.EmCtrlSupportedGamma(config.serial, config.model) && NativeMethods.EmCtrlSupportedFCFunctionExtension(config.serial, config.model, fineContrastMode, NativeMethods.EmCtrlFCFunction.EMC_FC_FUNCTION_GAMMA))
                        {
                            // A positive gamma arrives in hundredths, so 220 becomes 2.2; zero or
                            // negative values pass through unchanged, matching how
                            // generateComputer encodes them.
                            double gamma = config.gamma <= 0 ? (double)config.gamma : (double)config.gamma / 100.0;

                            if (Emerror.NativeMethods.EmSUCCEEDED(NativeMethods.EmCtrlSetGamma(config.serial, config.model, gamma)) == false)
                            {
                                throw new RemoteCommandException("1112");
                            }
                        }
                        else
                        {
                            infos.Add("111");
                        }
                    }
                    // Color mode, brightness, contrast, temperature and gamma changes are saved by
                    // one call at the end, which is skipped when a RemoteCommandException was
                    // thrown earlier.
                    if (config.colorMode != null || config.brightness != null || config.contrast != null || config.temperature != null || config.gamma != null)
                    {
                        App.appController.monitorController.save(config.serial, config.model);
                    }
                }
                catch (RemoteCommandException e)
                {
                    // The exception's code becomes the command's only error, because processing of
                    // that command stopped at the throw.
                    errors.Add(e.code);
                }
                catch (Exception e)
                {
                    App.appController.logController.logger.Error("0", e);
                    // Unexpected exceptions are logged and reported as 1999.
                    errors.Add("1999");
                }
                finally
                {
                    // The finally block guarantees a result for every command, whether it
                    // succeeded or failed.
                    if (errors.Count() > 0)
                    {
                        commandResult.errors = errors;
                        commandResult.result = false;
                    }

                    if (infos.Count() > 0)
                    {
                        // Info codes are attached whenever present, including on successful
                        // results.
                        commandResult.info = infos;
                    }

                    commandResults.Add(commandResult);
                }
            }
        }
    }
}
