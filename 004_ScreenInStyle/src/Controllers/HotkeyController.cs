/*
 * Registers the configured key combinations with Windows against one window handle and turns
 * presses into per-monitor work items. Registration keeps a map from each native hotkey id to its
 * combination. onHotkey translates the message id back into a combination and queues it, and
 * doWork later drains that queue. doWork matches each combination against the configured actions
 * and hands one action per matching monitor to HotkeyThreadController. start must run first so the
 * handle is set, while onOK and ResetRegisteredHotey rebuild the registrations from the current
 * settings.
 */
using log4net;
using Newtonsoft.Json.Linq;
using ScreenInStyle.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.RightsManagement;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;

namespace ScreenInStyle.Controllers
{
    public class HotkeyController
    {
        /// <summary>
        /// Win32 entry points for registering hotkeys and for creating the global atoms whose
        /// values serve as hotkey ids.
        /// </summary>
        internal static class NativeMethods
        {
            public const int MOD_CONTROL = 0x0002;
            public const int MOD_SHIFT = 0x0004;
            public const int WM_HOTKEY = 0x0312;
            public const int HOTKEY_ID = 1;

            [DllImport("user32.dll")]
            public static extern int RegisterHotKey(IntPtr HWnd, int ID, int MOD_KEY, int KEY);

            [DllImport("user32.dll")]
            public static extern int UnregisterHotKey(IntPtr HWnd, int ID);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern ushort GlobalAddAtom(string lpString);

            [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
            public static extern ushort GlobalDeleteAtom(ushort nAtom);
        }

        /// <summary>
        /// Window that receives the hotkey messages; it stays zero until start, and
        /// unregisterHotkey skips the native calls while it is zero.
        /// </summary>
        private IntPtr _wndHandle;
        /// <summary>
        /// Actions from the hotkey settings, or an empty list when hotkeys are disabled, so
        /// disabling leaves no combination registered.
        /// </summary>
        private List<HotkeyAction> _configHotkeyActions;
        /// <summary>
        /// Maps each successfully registered atom id to its combination; onHotkey uses it to turn
        /// the message id back into keys.
        /// </summary>
        private Dictionary<ushort, Hotkey> _registeredHotkeys;

        /// <summary>
        /// Presses waiting to be processed: onHotkey enqueues and doWork dequeues. The field is
        /// static, so each call to init replaces the queue for every instance.
        /// </summary>
        public static Queue<Hotkey> _reportHotkeyQueue;

        public HotkeyController()
        {
            init();
        }

        ~HotkeyController()
        {
        }

        public void init()
        {
            _wndHandle = IntPtr.Zero;
            _configHotkeyActions = new List<HotkeyAction>();
            _registeredHotkeys = new Dictionary<ushort, Hotkey>();
            _reportHotkeyQueue = new Queue<Hotkey>();
        }

        /// <summary>
        /// The delay is stored on HotkeyThreadController as its shared wait time, then
        /// registerHotkey replaces any earlier registrations.
        /// </summary>
        public void start(IntPtr hwnd, Models.Settings.HotkeyDelay hotkeyDelay)
        {
            _wndHandle = hwnd;
            if (App.appController.settingController.hotkeyConfig.hotkeyEnabled)
            {
                _configHotkeyActions = App.appController.settingController.hotkeyConfig.hotkeyActions;
            }
            else
            {
                _configHotkeyActions = new List<HotkeyAction>();
            }
            HotkeyThreadController.waitTime = hotkeyDelay.WaitTime;
            registerHotkey();
        }

        public void onHotkey(uint wParam)
        {
            if(App.appController.windowController.isSetting())
            {
                return;
            }
            // The message parameter carries the id given at registration, and truncating it to
            // ushort matches the atom ids used as map keys. Ids missing from the map, such as ones
            // whose registration failed, are ignored.
            var id = (ushort)wParam;
            if (_registeredHotkeys.ContainsKey(id))
            {
                _reportHotkeyQueue.Enqueue(_registeredHotkeys[id]);
            }
        }

        /// <summary>
        /// Re-reads the hotkey settings and re-registers everything on the window handle already
        /// set by start.
        /// </summary>
        public void onOK()
        {
            if(App.appController.settingController.hotkeyConfig.hotkeyEnabled)
            {
                _configHotkeyActions = App.appController.settingController.hotkeyConfig.hotkeyActions;
            }
            else
            {
                _configHotkeyActions = new List<HotkeyAction>();
            }
            registerHotkey();
        }

        public void ResetRegisteredHotey()
        {
            onOK();
        }

        public void doWork() 
        {
            // While settings are shown the queue is left untouched, so presses queued earlier are
            // handled on a later call.
            if(App.appController.windowController.isSetting())
            {
                return;
            }
            lock (App.appController.monitorController.lockObject)
            {
                while (_reportHotkeyQueue.Count > 0)
                {
                    Hotkey hotkey = _reportHotkeyQueue.Dequeue();
                    UInt32 modifierKey = hotkey.modifierKey;
                    UInt32 keyCode = hotkey.keyCode;
                    // Several actions may share one combination, and all of them match. Only input
                    // port, color mode and multi-window layout switches are dispatched; other
                    // action types on the same keys are skipped.
                    IEnumerable<HotkeyAction> queriedAction = from action in _configHotkeyActions
                                                              where (action.modifierKey == modifierKey &&
                                                              action.keyCode == keyCode &&
                                                              (action.actionType == HotkeyAction.ActionType.InputPortSwitch ||
                                                                action.actionType == HotkeyAction.ActionType.ColorModeSwitch ||
                                                                action.actionType == HotkeyAction.ActionType.MultiWindowLayoutSwitch))
                                                              select action;
                    List<Models.Monitor> monitors = App.appController.monitorController.supportedMonitorList();

                    // Each matching action becomes one copy per monitor whose simplified product
                    // equals the action's model and whose serial matches, or any serial when
                    // IsAnySerial is set. For example, an any-serial action with two matching
                    // monitors yields two copies, each carrying that monitor's full product name
                    // and its own serial.
                    IEnumerable<HotkeyAction> targetActions = queriedAction.SelectMany(action =>
                        from monitor in monitors
                        where monitor.simplifiedProduct == action.model && (monitor.serial == action.serial || action.IsAnySerial)
                       select new HotkeyAction()
                       {
                          model = monitor.product,
                          serial = monitor.serial,
                          actionType = action.actionType,
                          inputPort = action.inputPort,
                          inputPortText = action.inputPortText,
                          inputPortScreen = action.inputPortScreen,
                          inputPortScreenText = action.inputPortScreenText,
                          colorMode = action.colorMode,
                          colorModeText = action.colorModeText,
                          displayMode = action.displayMode,
                          layout = action.layout,
                          usbSelection = action.usbSelection,
                          soundSelection = action.soundSelection,
                          pinpWindowPos = action.pinpWindowPos,
                          pinpWindowSize = action.pinpWindowSize,
                          multiWindowPorts = action.multiWindowPorts
                       });
                    // One batch id per key press, shared by every work item that press produces.
                    string batchId = Guid.NewGuid().ToString();
                    foreach (HotkeyAction action in targetActions)
                    {
                        // Both queries are deferred, so the monitor matching runs here while the
                        // items are enumerated.
                        HotkeyThreadController.addWork(monitors, batchId, action, true);
                    }
                }
            }
        }

        private void registerHotkey()
        {
            // Old registrations are removed first so a reload leaves no stale combination active.
            if (_registeredHotkeys.Count() > 0)
            {
                unregisterHotkey();
            }

            IEnumerable<Hotkey> registeredHotkeys = from hotkey in _configHotkeyActions
                       select new Hotkey()
                {
                    hotkeyText = hotkey.hotkeyText,
                    modifierKey = hotkey.modifierKey,
                    keyCode = hotkey.keyCode
                };
            // Duplicates under DistinctHotkeyComparer are registered once; doWork later finds
            // every action that uses the combination.
            foreach (Hotkey hotkey in registeredHotkeys.Distinct(new Hotkey.DistinctHotkeyComparer()))
            {
                // A new GUID string yields a fresh global atom each time, and that atom value
                // becomes the hotkey id.
                ushort hotKeyId = NativeMethods.GlobalAddAtom(Guid.NewGuid().ToString());
                // Modifier flags and key code are passed as stored in the settings, with the
                // 0x4000 bit added to the modifiers.
                int ret = NativeMethods.RegisterHotKey(_wndHandle,
                                                        hotKeyId,
                                                        (int)hotkey.modifierKey | 0x4000,
                                                        (int)hotkey.keyCode);
                // On failure the combination is only logged and kept out of the map, so its
                // presses are never dispatched.
                if (ret == 0)//failed
                {
                    App.appController.logController.logger.Error(string.Format("registerHotkey failed. hotkeyId:{0}, hotkeyText:{1}", hotKeyId, hotkey.hotkeyText));
                }
                else//success
                {
                    App.appController.logController.logger.Info(string.Format("registerHotkey succeeded. hotkeyId:{0}, hotkeyText:{1}", hotKeyId, hotkey.hotkeyText));
                    _registeredHotkeys[hotKeyId] = hotkey;
                } 
            }
        }

        public void unregisterHotkey()
        {
            if (_wndHandle != IntPtr.Zero)
            {
                foreach(KeyValuePair<ushort, Hotkey> hotkey in _registeredHotkeys)
                {
                    int UnregisterHotKeyRet = NativeMethods.UnregisterHotKey(_wndHandle, hotkey.Key);
                    if (UnregisterHotKeyRet == 0)//failed
                    {
                        App.appController.logController.logger.Error(string.Format("unregisterHotkey failed. Key:{0}", hotkey.Key));
                    }
                    else//success
                    {
                        App.appController.logController.logger.Info(string.Format("unregisterHotkey succeeded. Key:{0}", hotkey.Key));
                    }
                }
            }
            // The map is cleared even when no handle was set or an unregister call failed, so the
            // next registration starts empty.
            _registeredHotkeys.Clear();
        }
    }
}
