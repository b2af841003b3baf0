using Microsoft.Win32;
using ScreenInStyle.Models;
using ScreenInStyleCommon.Resources.Strings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// Power control: a monitor's power button or EcoView Sense turns the other monitors off and
    /// on (and can lock the PC), the desktop shortcut turns the monitors off, and the Windows
    /// timers for monitor off, lock and sleep.
    /// </summary>
    public class PowerController
    {
        // HID report of the monitor page (0x82) for VCP D6h, power mode: 1 is on, 4 and 5 are off.
        private const ushort MONITOR_PAGE = 0x0082;
        private const ushort POWER_MODE_USAGE = 0x00D6;
        private const byte POWER_MODE_ON = 0x01;

        private object _lockObject;
        private Report _powerReport;
        private bool? _isEcoViewSensePowerSave;

        public PowerController()
        {
            init();
        }

        public void init()
        {
            _lockObject = new object();
            _powerReport = null;
            _isEcoViewSensePowerSave = null;
        }

        public void start()
        {
            updateDesktopShortcut(App.appController.settingController.powerConfig.monitorOffDesktopShortcut);
        }

        /// <summary>
        /// A monitor reported its power mode; doWork passes it on to the other monitors.
        /// </summary>
        public void onReport(string serial, string product, ushort page, ushort usage, byte[] data)
        {
            if (page != MONITOR_PAGE || usage != POWER_MODE_USAGE || data.Length == 0)
            {
                return;
            }
            if (App.appController.windowController.isSetting())
            {
                return;
            }
            var report = new Report(serial, product);
            report.signalStatus = data[0] == POWER_MODE_ON ? Pc.SignalStatus.On : Pc.SignalStatus.Off;
            lock (_lockObject)
            {
                _powerReport = report;
            }
            App.appController.logController.logger.Debug("Report Power: " + serial + " " + product + " " + report.signalStatus.ToString());
        }

        /// <summary>
        /// Runs on the monitor loop: power-button sync and EcoView Sense sync.
        /// </summary>
        public void doWork()
        {
            var powerConfig = App.appController.settingController.powerConfig;

            Report report;
            lock (_lockObject)
            {
                report = _powerReport;
                _powerReport = null;
            }
            if (report != null && powerConfig.powerButtonSync)
            {
                setOtherMonitorsPower(Monitor.getKey(report.serial, report.product), report.signalStatus == Pc.SignalStatus.On);
            }

            if (powerConfig.ecoViewSenseSync)
            {
                Monitor sensor = App.appController.monitorController.ecoViewSenseOnMonitor();
                if (sensor == null)
                {
                    _isEcoViewSensePowerSave = null;
                    return;
                }
                bool isPowerSave = App.appController.monitorController.isEcoViewSensePowerSave(sensor.serial, sensor.product);
                // Only a change of the sensor's state is passed on.
                if (_isEcoViewSensePowerSave != null && _isEcoViewSensePowerSave != isPowerSave)
                {
                    setOtherMonitorsPower(sensor.key, !isPowerSave);
                }
                _isEcoViewSensePowerSave = isPowerSave;
            }
            else
            {
                _isEcoViewSensePowerSave = null;
            }
        }

        private void setOtherMonitorsPower(string sourceKey, bool isOn)
        {
            var settingController = App.appController.settingController;
            App.appController.logController.logger.Debug("setOtherMonitorsPower: " + sourceKey + " " + isOn.ToString());
            if (!isOn && settingController.otherConfig.powerButtonSyncSignalOff)
            {
                // Turning the display signal off sends every monitor into power save.
                App.appController.messageController.powerOffMonitors();
            }
            else
            {
                foreach (Monitor monitor in App.appController.monitorController.supportedMonitorList().Where(m => m.key != sourceKey))
                {
                    if (isOn)
                    {
                        App.appController.monitorController.powerOn(monitor.serial, monitor.product);
                    }
                    else
                    {
                        App.appController.monitorController.powerOff(monitor.serial, monitor.product);
                    }
                }
                if (isOn)
                {
                    App.appController.messageController.powerOnMonitors();
                }
            }
            if (!isOn && settingController.powerConfig.lockAfterMonitorOff)
            {
                PcController.NativeMethods.LockWorkStation();
            }
        }

        /// <summary>
        /// The desktop shortcut (/off) turns the monitors off.
        /// </summary>
        public void onDesktopShortcut()
        {
            var powerConfig = App.appController.settingController.powerConfig;
            if (!powerConfig.monitorOffDesktopShortcut)
            {
                return;
            }
            App.appController.messageController.powerOffMonitors();
            if (powerConfig.lockAfterMonitorOff)
            {
                PcController.NativeMethods.LockWorkStation();
            }
        }

        /// <summary>
        /// Puts the monitor-off shortcut on the desktop, or takes it away.
        /// </summary>
        public void updateDesktopShortcut(bool isEnabled)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), AppStrings.desktopShortcutName + ".lnk");
            try
            {
                if (isEnabled)
                {
                    Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                    dynamic shell = Activator.CreateInstance(shellType);
                    dynamic shortcut = shell.CreateShortcut(path);
                    shortcut.TargetPath = Environment.ProcessPath;
                    shortcut.Arguments = "/off";
                    shortcut.Description = AppStrings.desktopShortcutDescription;
                    shortcut.Save();
                }
                else if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                App.appController.logController.logger.Error("0", ex);
            }
        }

        /// <summary>
        /// Sets the Windows timers, in seconds (0 is never): monitor off and sleep in the active
        /// power plan, lock as the secure screen saver.
        /// </summary>
        public bool setTimers(uint powerOffSeconds, uint lockPcSeconds, uint sleepPcSeconds)
        {
            bool result = PcController.writePowerValue(PcController.NativeMethods.GUID_VIDEO_SUBGROUP, PcController.NativeMethods.GUID_VIDEO_POWERDOWN_TIMEOUT, powerOffSeconds)
                && PcController.writePowerValue(PcController.NativeMethods.GUID_SLEEP_SUBGROUP, PcController.NativeMethods.GUID_STANDBY_TIMEOUT, sleepPcSeconds);

            uint flags = PcController.NativeMethods.SPIF_UPDATEINIFILE | PcController.NativeMethods.SPIF_SENDCHANGE;
            result &= PcController.NativeMethods.SystemParametersInfo(PcController.NativeMethods.SPI_SETSCREENSAVEACTIVE, lockPcSeconds > 0 ? 1u : 0u, IntPtr.Zero, flags);
            if (lockPcSeconds > 0)
            {
                result &= PcController.NativeMethods.SystemParametersInfo(PcController.NativeMethods.SPI_SETSCREENSAVETIMEOUT, lockPcSeconds, IntPtr.Zero, flags);
                using (var desktop = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop"))
                {
                    desktop.SetValue("ScreenSaverIsSecure", "1");
                }
            }

            App.appController.pcController.getPcInfo(false);
            if (!result)
            {
                App.appController.logController.logger.Error("0");
            }
            return result;
        }

        /// <summary>
        /// The candidate nearest to value; the smaller one on a tie.
        /// </summary>
        public static uint getNearValue(uint value, List<uint> candidates)
        {
            return candidates.OrderBy(c => Math.Abs((long)c - value)).ThenBy(c => c).First();
        }
    }
}
