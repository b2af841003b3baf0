using ScreenInStyle.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// Auto colour mode: the monitors take the colour mode registered for the application in the
    /// foreground, else the default mode. Also keeps the application lists of the AutoColorMode
    /// page. Applications are identified by their executable's path.
    /// </summary>
    public class AutoColorModeController
    {
        private Dictionary<string, StartedApp> _startedApps;
        private Dictionary<string, StartedApp> _unregisteredStartedApps;
        private Dictionary<StartedApp, string> _registeredApps;
        private Dictionary<string, StartedApp> _unstartedApps;
        private string _foregroundAppPath;
        private uint? _appliedColorMode;

        /// <summary>
        /// Running applications that have no colour mode, by path.
        /// </summary>
        public Dictionary<string, StartedApp> unregisteredStartedApps { get { return _unregisteredStartedApps; } }

        /// <summary>
        /// Applications with a colour mode, and the mode's name.
        /// </summary>
        public Dictionary<StartedApp, string> registeredApps { get { return _registeredApps; } }

        /// <summary>
        /// Applications that are not running but are to be listed, by path.
        /// </summary>
        public Dictionary<string, StartedApp> unstartedApps { get { return _unstartedApps; } }

        public AutoColorModeController()
        {
            init();
        }

        public void init()
        {
            _startedApps = new Dictionary<string, StartedApp>();
            _unregisteredStartedApps = new Dictionary<string, StartedApp>();
            _registeredApps = new Dictionary<StartedApp, string>();
            _unstartedApps = new Dictionary<string, StartedApp>();
            _foregroundAppPath = null;
            _appliedColorMode = null;
        }

        public void start()
        {
            onOK();
        }

        /// <summary>
        /// Lists the running applications that have a window.
        /// </summary>
        public void enumStartedApps()
        {
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (process.MainWindowHandle == IntPtr.Zero)
                    {
                        continue;
                    }
                    string path = process.MainModule?.FileName;
                    if (path != null && !_startedApps.ContainsKey(path))
                    {
                        _startedApps[path] = createApp(path);
                    }
                }
                catch (Exception)
                {
                    // Processes of other users or elevated ones cannot be read and are left out.
                }
                finally
                {
                    process.Dispose();
                }
            }
        }

        public void clearStartedApps()
        {
            _startedApps.Clear();
        }

        private static StartedApp createApp(string path)
        {
            var info = FileVersionInfo.GetVersionInfo(path);
            string name = string.IsNullOrEmpty(info.FileDescription) ? System.IO.Path.GetFileNameWithoutExtension(path) : info.FileDescription;
            return new StartedApp(path, name, System.Drawing.Icon.ExtractAssociatedIcon(path));
        }

        public void updateUnregisteredStartedApps(List<string> registeredPaths)
        {
            _unregisteredStartedApps.Clear();
            foreach (var pair in _startedApps.Where(pair => !registeredPaths.Contains(pair.Key)))
            {
                _unregisteredStartedApps[pair.Key] = pair.Value;
            }
        }

        public void updateRegisteredApps(Dictionary<string, uint> registered)
        {
            _registeredApps.Clear();
            var colorModes = App.appController.capabilityController.allColorModes;
            foreach (var pair in registered)
            {
                StartedApp app;
                if (!_startedApps.TryGetValue(pair.Key, out app) && !_unstartedApps.TryGetValue(pair.Key, out app))
                {
                    var icon = System.IO.File.Exists(pair.Key) ? System.Drawing.Icon.ExtractAssociatedIcon(pair.Key) : null;
                    app = new StartedApp(pair.Key, System.IO.Path.GetFileNameWithoutExtension(pair.Key), icon);
                    _unstartedApps[pair.Key] = app;
                }
                _registeredApps[app] = colorModes.TryGetValue(pair.Value, out string name) ? name : pair.Value.ToString();
            }
        }

        /// <summary>
        /// Running applications are no longer held as unstarted.
        /// </summary>
        public void updateUnstartedApps()
        {
            foreach (string path in _unstartedApps.Keys.Where(path => _startedApps.ContainsKey(path)).ToList())
            {
                _unstartedApps.Remove(path);
            }
        }

        /// <summary>
        /// The saved settings changed: the colour mode is chosen again on the next doWork.
        /// </summary>
        public void onOK()
        {
            _foregroundAppPath = null;
            _appliedColorMode = null;
        }

        /// <summary>
        /// Runs on the monitor loop: when another application comes to the foreground, the
        /// monitors take its colour mode.
        /// </summary>
        public void doWork()
        {
            var config = App.appController.settingController.autoColorModeConfig;
            if (!config.autoColorModeEnabled || App.appController.windowController.isSetting())
            {
                return;
            }

            string path = getForegroundAppPath();
            if (path == null || path == _foregroundAppPath)
            {
                return;
            }
            _foregroundAppPath = path;

            uint? colorMode = null;
            if (config.registeredApps.TryGetValue(path, out uint registered))
            {
                colorMode = registered;
            }
            else if (config.defaultColorModeEnabled)
            {
                colorMode = config.defaultColorMode;
            }

            if (colorMode != null && colorMode != _appliedColorMode)
            {
                App.appController.logController.logger.Debug("autoColorMode: " + path + " " + colorMode.ToString());
                App.appController.monitorController.changeMonitorsColorMode(colorMode.Value);
                _appliedColorMode = colorMode;
            }
        }

        private static string getForegroundAppPath()
        {
            IntPtr hwnd = NativeMethods.GetForegroundWindow();
            if (hwnd == IntPtr.Zero)
            {
                return null;
            }
            NativeMethods.GetWindowThreadProcessId(hwnd, out uint processId);
            try
            {
                using (Process process = Process.GetProcessById((int)processId))
                {
                    return process.MainModule?.FileName;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll")]
            public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        }
    }
}
