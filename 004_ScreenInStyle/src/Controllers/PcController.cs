using Microsoft.Win32;
using ScreenInStyle.Models;
using System;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// The PC: its information for the server report, its power timers, and the Windows
    /// notifications about power, devices and displays.
    /// </summary>
    public class PcController
    {
        private Pc _pc;
        private IntPtr _displayStateNotification;

        public Pc pc { get { return _pc; } }

        public PcController()
        {
            init();
        }

        public void init()
        {
            _pc = new Pc();
            _displayStateNotification = IntPtr.Zero;
        }

        /// <summary>
        /// Asks Windows to tell the window hwnd when the displays turn on or off.
        /// </summary>
        public void start(IntPtr hwnd)
        {
            Guid guid = NativeMethods.GUID_CONSOLE_DISPLAY_STATE;
            _displayStateNotification = NativeMethods.RegisterPowerSettingNotification(hwnd, ref guid, NativeMethods.DEVICE_NOTIFY_WINDOW_HANDLE);
            if (_displayStateNotification == IntPtr.Zero)
            {
                App.appController.logController.logger.Error("0");
            }
        }

        /// <summary>
        /// Windows 10 or later.
        /// </summary>
        public bool isSupportedOs()
        {
            return OperatingSystem.IsWindowsVersionAtLeast(10);
        }

        /// <summary>
        /// Reads the PC's information into pc. activeDirectory: also read the user's department
        /// from the directory. Returns false if a part could not be read.
        /// </summary>
        public bool getPcInfo(bool activeDirectory)
        {
            bool result = true;
            try
            {
                _pc.name = Environment.MachineName;
                _pc.os = RuntimeInformation.OSDescription;
                _pc.architecture = RuntimeInformation.OSArchitecture.ToString();
                _pc.domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                _pc.partOfDomain = !string.IsNullOrEmpty(_pc.domain);
                _pc.user = WindowsIdentity.GetCurrent().Name;
                _pc.timeZone = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
                _pc.language = CultureInfo.CurrentUICulture.Name;

                getNetworkInfo();
                getPowerInfo();
            }
            catch (Exception ex)
            {
                App.appController.logController.logger.Error("0", ex);
                result = false;
            }

            try
            {
                using (var computerSystem = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementBaseObject o in computerSystem.Get())
                    {
                        _pc.manufacturer = o["Manufacturer"]?.ToString() ?? string.Empty;
                        _pc.model = o["Model"]?.ToString() ?? string.Empty;
                    }
                }
                using (var bios = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    foreach (ManagementBaseObject o in bios.Get())
                    {
                        _pc.serial = o["SerialNumber"]?.ToString() ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                App.appController.logController.logger.Error("1", ex);
                result = false;
            }

            if (activeDirectory && _pc.partOfDomain)
            {
                try
                {
                    using (var user = UserPrincipal.Current)
                    {
                        var entry = user.GetUnderlyingObject() as System.DirectoryServices.DirectoryEntry;
                        _pc.department = entry?.Properties["department"]?.Value?.ToString() ?? string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    App.appController.logController.logger.Error("2", ex);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// The addresses of the first network adapter that is up and has a gateway.
        /// </summary>
        private void getNetworkInfo()
        {
            var adapter = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(n => n.GetIPProperties().GatewayAddresses.Count > 0)
                .FirstOrDefault();
            if (adapter == null)
            {
                return;
            }
            var addresses = adapter.GetIPProperties().UnicastAddresses;
            _pc.ipAddress = addresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? string.Empty;
            _pc.ipv6Address = addresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetworkV6)?.Address.ToString() ?? string.Empty;
            _pc.macAddress = string.Join("-", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// The AC timers of the active power plan, the screen saver and the passwords on wake.
        /// </summary>
        private void getPowerInfo()
        {
            _pc.powerOffSeconds = readPowerValue(NativeMethods.GUID_VIDEO_SUBGROUP, NativeMethods.GUID_VIDEO_POWERDOWN_TIMEOUT);
            _pc.sleepPcSeconds = readPowerValue(NativeMethods.GUID_SLEEP_SUBGROUP, NativeMethods.GUID_STANDBY_TIMEOUT);
            // Hybrid sleep on: the PC hibernates as it sleeps.
            _pc.hibernationSleep = readPowerValue(NativeMethods.GUID_SLEEP_SUBGROUP, NativeMethods.GUID_HYBRID_SLEEP) != 0;
            _pc.sleepPassword = readPowerValue(NativeMethods.NO_SUBGROUP_GUID, NativeMethods.GUID_LOCK_CONSOLE_ON_WAKE) != 0;

            bool active = false;
            NativeMethods.SystemParametersInfo(NativeMethods.SPI_GETSCREENSAVEACTIVE, 0, ref active, 0);
            _pc.screenSaver = active;
            uint timeout = 0;
            NativeMethods.SystemParametersInfo(NativeMethods.SPI_GETSCREENSAVETIMEOUT, 0, ref timeout, 0);
            using (var desktop = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
            {
                _pc.screenSaverPassword = desktop?.GetValue("ScreenSaverIsSecure")?.ToString() == "1";
            }
            // The PC locks when the secure screen saver starts.
            _pc.lockPcSeconds = (active && _pc.screenSaverPassword) ? timeout : 0;
        }

        private static uint readPowerValue(Guid subgroup, Guid setting)
        {
            uint value = 0;
            if (NativeMethods.PowerGetActiveScheme(IntPtr.Zero, out IntPtr scheme) == 0)
            {
                Guid schemeGuid = Marshal.PtrToStructure<Guid>(scheme);
                NativeMethods.PowerReadACValueIndex(IntPtr.Zero, ref schemeGuid, ref subgroup, ref setting, out value);
                NativeMethods.LocalFree(scheme);
            }
            return value;
        }

        /// <summary>
        /// Writes a timer to the active power plan, on AC and on battery.
        /// </summary>
        public static bool writePowerValue(Guid subgroup, Guid setting, uint value)
        {
            if (NativeMethods.PowerGetActiveScheme(IntPtr.Zero, out IntPtr scheme) != 0)
            {
                return false;
            }
            Guid schemeGuid = Marshal.PtrToStructure<Guid>(scheme);
            NativeMethods.LocalFree(scheme);
            return NativeMethods.PowerWriteACValueIndex(IntPtr.Zero, ref schemeGuid, ref subgroup, ref setting, value) == 0
                && NativeMethods.PowerWriteDCValueIndex(IntPtr.Zero, ref schemeGuid, ref subgroup, ref setting, value) == 0
                && NativeMethods.PowerSetActiveScheme(IntPtr.Zero, ref schemeGuid) == 0;
        }

        /// <summary>
        /// Resume: the monitors are detected again. Display on/off: pc.signal follows it.
        /// </summary>
        public void onPowerBroadcast(uint wParam, long lParam)
        {
            switch (wParam)
            {
                case NativeMethods.PBT_APMRESUMEAUTOMATIC:
                    App.appController.logController.logger.Debug("PBT_APMRESUMEAUTOMATIC");
                    App.appController.monitorController.refreshMonitors(MonitorController.ReportType.All);
                    break;
                case NativeMethods.PBT_POWERSETTINGCHANGE:
                    var setting = Marshal.PtrToStructure<NativeMethods.POWERBROADCAST_SETTING>(new IntPtr(lParam));
                    if (setting.PowerSetting == NativeMethods.GUID_CONSOLE_DISPLAY_STATE)
                    {
                        // 0: off, 1: on, 2: dimmed.
                        _pc.signal = setting.Data == 0 ? Pc.SignalStatus.Off : Pc.SignalStatus.On;
                        App.appController.logController.logger.Debug("signal: " + _pc.signal.ToString());
                    }
                    break;
            }
        }

        /// <summary>
        /// A device was added or removed: the monitors are detected again.
        /// </summary>
        public void onDeviceChange(uint wParam, long lParam)
        {
            if (wParam == NativeMethods.DBT_DEVNODES_CHANGED)
            {
                App.appController.monitorController.refreshMonitors(MonitorController.ReportType.All);
            }
        }

        public void onDisplayChange()
        {
            App.appController.monitorController.refreshMonitors(MonitorController.ReportType.All);
        }

        public void onDpiChanged()
        {
            App.appController.monitorController.refreshMonitors(MonitorController.ReportType.All);
        }

        // The Windows settings pages the Windows guide opens.
        public void showAdjustScreenResolutionSetting() { openSetting("ms-settings:display"); }
        public void showPowerOptionsSetting() { openSetting("ms-settings:powersleep"); }
        public void showScreensaverSetting() { openSetting("control.exe", "desk.cpl,,@screensaver"); }
        public void showNetworkConnectionSetting() { openSetting("ms-settings:network"); }
        public void showChangeTextSizeSetting() { openSetting("ms-settings:easeofaccess-display"); }
        public void showSleepPasswordSetting() { openSetting("ms-settings:signinoptions"); }
        public void showSoundDeviceSetting() { openSetting("ms-settings:sound"); }

        private void openSetting(string target, string arguments = "")
        {
            try
            {
                Process.Start(new ProcessStartInfo(target, arguments) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                App.appController.logController.logger.Error("0", ex);
            }
        }

        internal static class NativeMethods
        {
            public const uint PBT_APMRESUMEAUTOMATIC = 0x0012;
            public const uint PBT_POWERSETTINGCHANGE = 0x8013;
            public const uint DBT_DEVNODES_CHANGED = 0x0007;
            public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
            public const uint SPI_GETSCREENSAVETIMEOUT = 0x000E;
            public const uint SPI_SETSCREENSAVETIMEOUT = 0x000F;
            public const uint SPI_GETSCREENSAVEACTIVE = 0x0010;
            public const uint SPI_SETSCREENSAVEACTIVE = 0x0011;
            public const uint SPIF_UPDATEINIFILE = 0x01;
            public const uint SPIF_SENDCHANGE = 0x02;

            public static readonly Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("6fe69556-704a-47a0-8f24-c28d936fda47");
            public static readonly Guid NO_SUBGROUP_GUID = new Guid("fea3413e-7e05-4911-9a71-700331f1c294");
            public static readonly Guid GUID_LOCK_CONSOLE_ON_WAKE = new Guid("0e796bdb-100d-47d6-a2d5-f7d2daa51f51");
            public static readonly Guid GUID_VIDEO_SUBGROUP = new Guid("7516b95f-f776-4464-8c53-06167f40cc99");
            public static readonly Guid GUID_VIDEO_POWERDOWN_TIMEOUT = new Guid("3c0bc021-c8a8-4e07-a973-6b14cbcb2b7e");
            public static readonly Guid GUID_SLEEP_SUBGROUP = new Guid("238c9fa8-0aad-41ed-83f4-97be242c8f20");
            public static readonly Guid GUID_STANDBY_TIMEOUT = new Guid("29f6c1db-86da-48c5-9fdb-f2b67b1f44da");
            public static readonly Guid GUID_HYBRID_SLEEP = new Guid("94ac6d29-73ce-41a6-809f-6363ba21b47e");

            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            public struct POWERBROADCAST_SETTING
            {
                public Guid PowerSetting;
                public uint DataLength;
                public byte Data;
            }

            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref uint pvParam, uint fWinIni);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

            [DllImport("powrprof.dll")]
            public static extern uint PowerGetActiveScheme(IntPtr UserRootPowerKey, out IntPtr ActivePolicyGuid);

            [DllImport("powrprof.dll")]
            public static extern uint PowerReadACValueIndex(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, out uint AcValueIndex);

            [DllImport("powrprof.dll")]
            public static extern uint PowerWriteACValueIndex(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, uint AcValueIndex);

            [DllImport("powrprof.dll")]
            public static extern uint PowerWriteDCValueIndex(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, uint DcValueIndex);

            [DllImport("powrprof.dll")]
            public static extern uint PowerSetActiveScheme(IntPtr UserRootPowerKey, ref Guid SchemeGuid);

            [DllImport("kernel32.dll")]
            public static extern IntPtr LocalFree(IntPtr hMem);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool LockWorkStation();
        }
    }
}
