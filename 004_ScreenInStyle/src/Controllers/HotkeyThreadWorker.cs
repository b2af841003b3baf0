/*
 * Performs one hotkey action against a monitor identified by serial and model, then reports
 * completion. doWork picks the action by its type. In a finally block it invokes the callback with
 * this worker's id, so the controller's bookkeeping runs even when the action throws. Each action
 * first publishes its event id as the running one. Input port and multi-window actions sleep for
 * the configured wait, and when the monitor is off or reports an unknown signal they power-cycle
 * it before sending commands; colour mode changes skip both steps.
 */
using ScreenInStyle.Libs.Libemc;

using ScreenInStyle.Models;

using System.Threading;

namespace ScreenInStyle.Controllers
{
    // HotkeyThreadWorker class
    public class HotkeyThreadWorker
    {
        private string _hotkeyEventID;
        private string _threadID;
        private HotkeyAction _action;
        private bool _signalCheckFlg;
        /// <summary>
        /// Delay in milliseconds applied before input port and layout switches;
        /// Action_ColorModeSwitch does not use it.
        /// </summary>
        private int _waitTime;
        private HotkeyThreadWokerCallback _callback;

        // HotkeyThreadWorker
        public HotkeyThreadWorker(string hotkeyEventID, string threadID, HotkeyAction hotKeyAction, bool signalCheckFlg, int waitTime, HotkeyThreadWokerCallback callback)
        {
            _hotkeyEventID = hotkeyEventID;
            _threadID = threadID;

            _action = hotKeyAction;
            _signalCheckFlg = signalCheckFlg;
            _waitTime = waitTime;

            _callback = callback;
        }

        // doWork
        public void doWork()
        {
            try
            {
                // Action types other than these three do nothing, but the callback in finally
                // still runs.
                if (_action.actionType == HotkeyAction.ActionType.InputPortSwitch)
                {
                    Action_InputPortSwitch();
                }
                else if (_action.actionType == HotkeyAction.ActionType.ColorModeSwitch)
                {
                    Action_ColorModeSwitch();
                }
                else if (_action.actionType == HotkeyAction.ActionType.MultiWindowLayoutSwitch)
                {
                    Action_MultiWindowLayoutSwitch();
                }
            }
            finally
            {
                _callback(_threadID);
            }
        }

        // Action_InputPortSwitch
        private void Action_InputPortSwitch()
        {
            // Blocks the calling thread, and because addWork runs the worker directly, the caller
            // waits too.
            Thread.Sleep(_waitTime);

            HotkeyThreadController.runningHotkeyEventId = _hotkeyEventID;

            if (App.appController.monitorController.isPowerOnAndSignalNotUnknown(_action.serial, _action.model))
            {
                App.appController.monitorController.hideOsd(_action.serial, _action.model);                   
            }
            else
            {
                // Power-cycles the monitor: off, a 200 ms pause, on, then a 3500 ms wait before
                // the active window and input port commands are sent.
                App.appController.monitorController.powerOff(_action.serial, _action.model);
                Thread.Sleep(200);
                App.appController.monitorController.powerOn(_action.serial, _action.model);
                Thread.Sleep(3500);
            }

            // Stays true unless setting the active window fails, and a failure skips the input
            // port change.
            bool suceess = true;

            if (_action.inputPortScreen != null)
            {
                // When the monitor lacks active-window support, this step is skipped and success
                // stays true.
                if (NativeMethods.EmCtrlSupportedEVActiveWindow(_action.serial, _action.model))
                {
                    uint value = MonitorController.convertActiveWindowsToEmc((uint)_action.inputPortScreen);
                    // Writes the active window only when it differs, so a monitor already showing
                    // that window gets no extra command.
                    if (App.appController.monitorController.getActiveWindow(_action.serial, _action.model) != value)
                    {
                        if (!App.appController.monitorController.setActiveWindow(_action.serial, _action.model, value))
                        {
                            suceess = false;
                        }
                    }
                }
            }

            if (suceess)
            {
                if (_action.inputPort != null)
                {
                    // The stored port number is converted to the library's code before it is sent.
                    uint value = MonitorController.convertInputPortToEmc((uint)_action.inputPort);
                    App.appController.monitorController.setInputPort(_action.serial, _action.model, value);
                }
            }
        }

        // Action_ColorModeSwitch
        private void Action_ColorModeSwitch()
        {
            HotkeyThreadController.runningHotkeyEventId = _hotkeyEventID;

            if (_action.colorMode != null)
            {
                // Only when the wanted mode differs from the current one is the OSD hidden and the
                // new mode written.
                if (_action.colorMode != App.appController.monitorController.getColorMode(_action.serial, _action.model))
                {
                    App.appController.monitorController.hideOsd(_action.serial, _action.model);
                    App.appController.monitorController.setColorMode(_action.serial, _action.model, (uint)_action.colorMode);
                }
            }
        }

        // Action_MultiWindowLayoutSwitch
        private void Action_MultiWindowLayoutSwitch()
        {
            Thread.Sleep(_waitTime);
            
            HotkeyThreadController.runningHotkeyEventId = _hotkeyEventID;

            // A null port list passes this test, because a null Count compared with 0 is not
            // equal; only an empty list stops it.
            if      (_action.displayMode != null
                  && _action.layout != null
                  && _action.usbSelection != null
                  && _action.soundSelection != null
                  && _action.multiWindowPorts?.Count != 0)
            {
                if (!App.appController.monitorController.isPowerOnAndSignalNotUnknown(_action.serial, _action.model))
                {
                    App.appController.monitorController.powerOff(_action.serial, _action.model);
                    Thread.Sleep(200);
                    App.appController.monitorController.powerOn(_action.serial, _action.model);
                    Thread.Sleep(3500);
                }

                // The four values checked above are non-null here, while the picture-in-picture
                // position and size stay nullable and pass through as null when unset.
                App.appController.monitorController.setMultiWindowLayout(_action.serial,
                                                                         _action.model,
                                                                         (byte)_action.displayMode,
                                                                         (byte)_action.layout,
                                                                         (byte)_action.usbSelection,
                                                                         (byte)_action.soundSelection,
                                                                         (byte?)_action.pinpWindowPos,
                                                                         (byte?)_action.pinpWindowSize,
                                                                         _action.multiWindowPorts);
            }
        }
    }
}
