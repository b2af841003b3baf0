/*
 * Sends and receives window messages for the application. showStartedAppMainWindow and
 * onDesktopShortcut post a WM_COMMAND with an application command id to the top-level window
 * titled DummyWindow. wndProc's WM_COMMAND branch dispatches those same two ids to show the main
 * window or to the power controller. powerOnMonitors and powerOffMonitors broadcast the system
 * monitor power command to all top-level windows. wndProc also routes power, device, display, DPI
 * and hotkey notifications to the matching controllers, logging each of those at debug level.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ScreenInStyle.Controllers
{
    // MessageController class
    public class MessageController
    {
        public MessageController()
        {
            init();
        }

        // init
        public void init()
        {
        }

        // showStartedAppMainWindow
        public void showStartedAppMainWindow() 
        {
            // Has no effect when no DummyWindow exists, and the bool from postMessage is
            // discarded.
            postMessage("DummyWindow", NativeMethods.WM_COMMAND, NativeMethods.IDM_SHOW, 0);
        }

        // onDesktopShortcut
        public void onDesktopShortcut() 
        {
            postMessage("DummyWindow", NativeMethods.WM_COMMAND, NativeMethods.IDM_OFF, 0);
        }

        // powerOnMonitors
        public void powerOnMonitors()
        {
            // An lParam of -1 asks Windows to turn displays on; PostMessage returns at once
            // without waiting for any window to handle it.
            NativeMethods.PostMessage(new IntPtr(NativeMethods.HWND_BROADCAST),
                                      NativeMethods.WM_SYSCOMMAND,
                                      new IntPtr(NativeMethods.SC_MONITORPOWER),
                                      new IntPtr(-1));
        }

        // powerOffMonitors
        public void powerOffMonitors()
        {
            // An lParam of 2 selects the off state of SC_MONITORPOWER, where 1 would mean low
            // power.
            NativeMethods.PostMessage(new IntPtr(NativeMethods.HWND_BROADCAST),
                                      NativeMethods.WM_SYSCOMMAND,
                                      new IntPtr(NativeMethods.SC_MONITORPOWER),
                                      new IntPtr(2));
        }

        // wndProc
        public void wndProc(UInt32 message, UInt32 wParam, Int64 lParam)
        {
            // Messages not listed here fall through with no action.
            switch (message)
            {
                case NativeMethods.WM_COMMAND:
                {
                    // Only IDM_SHOW and IDM_OFF are handled; other command ids are ignored.
                    switch (wParam)
                    {
                        case NativeMethods.IDM_SHOW:
                        {
                            App.appController.windowController.showMainWindow();
                            break;
                        }
                        case NativeMethods.IDM_OFF:
                        {
                            App.appController.powerController.onDesktopShortcut();
                            break;
                        }
                    }
                    break;
                }
                case NativeMethods.WM_POWERBROADCAST:
                {
                    App.appController.logController.logger.Debug("WM_POWERBROADCAST");
                    // wParam and lParam are handed over unchanged for the PC controller to
                    // interpret.
                    App.appController.pcController.onPowerBroadcast(wParam, lParam);
                    break;
                }
                case NativeMethods.WM_DEVICECHANGE:
                {
                    App.appController.logController.logger.Debug("WM_DEVICECHANGE");
                    App.appController.pcController.onDeviceChange(wParam, lParam);
                    break;
                }
                case NativeMethods.WM_DISPLAYCHANGE:
                {
                    App.appController.logController.logger.Debug("WM_DISPLAYCHANGE");
                    App.appController.pcController.onDisplayChange();
                    break;
                }
                case NativeMethods.WM_DPICHANGED:
                {
                    App.appController.logController.logger.Debug("WM_DPICHANGED");
                    App.appController.pcController.onDpiChanged();
                    break;
                }
                case NativeMethods.WM_HOTKEY:
                {
                    App.appController.logController.logger.Debug("WM_HOTKEY");
                    // For WM_HOTKEY, wParam carries the id given when the hotkey was registered,
                    // and onHotkey receives it.
                    App.appController.hotkeyController.onHotkey(wParam);
                    break;
                }
            }
        }

        // postMessage
        private bool postMessage(string target, UInt32 message, UInt32 wParam, UInt32 lParam)
        {
            // With a null class, FindWindow matches by title only and returns zero when no
            // top-level window has that title.
            IntPtr rtnHWND = NativeMethods.FindWindow(null, target);
            if (rtnHWND != IntPtr.Zero)
            {
                // GA_ROOT yields the root ancestor, which for a top-level window found by
                // FindWindow is that window itself.
                rtnHWND = NativeMethods.GetAncestor(rtnHWND, NativeMethods.GA_ROOT);
                if (rtnHWND != IntPtr.Zero)
                {
                    // PostMessage's result is true when the message was queued, not when it was
                    // handled.
                    return NativeMethods.PostMessage(rtnHWND, message, new IntPtr(wParam), new IntPtr(lParam));
                }
            }
            return false;
        }

        // NativeMethod class
        internal static class NativeMethods
        {
            /// <summary>
            /// Standard Win32 message numbers matched in wndProc.
            /// </summary>
            public const UInt32 WM_COMMAND = 0x0111;
            public const UInt32 WM_POWERBROADCAST = 0x0218;
            public const UInt32 WM_DEVICECHANGE = 0x0219;
            public const UInt32 WM_DISPLAYCHANGE = 0x007E;
            public const UInt32 WM_DPICHANGED = 0x02E0;
            /// <summary>
            /// Application command ids carried in WM_COMMAND's wParam, shared by the posting
            /// methods and wndProc.
            /// </summary>
            public const UInt32 IDM_SHOW = 0x8004;
            public const UInt32 IDM_OFF = 0x8005;

            /// <summary>
            /// HWND_BROADCAST addresses every top-level window.
            /// </summary>
            public const int HWND_BROADCAST = 0xffff;
            public const int WM_SYSCOMMAND = 0x0112;
            public const int SC_MONITORPOWER = 0xF170;

            public const int WM_HOTKEY = 0x0312;

            [DllImport("user32.dll", EntryPoint = "SendMessage")]
            public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 message, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll", EntryPoint = "PostMessage")]
            public static extern bool PostMessage(IntPtr hWnd, UInt32 message, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll", EntryPoint="FindWindow", CharSet=CharSet.Unicode)]
            public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            [DllImport("user32.dll", EntryPoint="GetAncestor")]
            public static extern IntPtr GetAncestor(IntPtr hWnd, UInt32 gaFlags);
            /// <summary>
            /// Flag telling GetAncestor to return the root window.
            /// </summary>
            public static UInt32 GA_ROOT = 2;
        }
    }
}
