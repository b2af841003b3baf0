/*
 * Switches a monitor's input port when a hotkey fires, and maps the app's port enum to the monitor
 * library's enum. RunAction waits for the configured hotkey delay. If the monitor is on with a
 * known signal, it hides the OSD; otherwise it power-cycles the monitor and waits for the OSD to
 * appear. If a target window is given and the monitor supports active windows, that window is
 * selected before the input changes, so the new port lands on that window.
 */
using ZenlaLio;
using static ZenlaLio.Emc;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.Hotkey
{
    internal record HotkeyActionInputPort(
        UsbCommandInputPort Port,
        EVActiveWindow? InputPortScreen) : IHotkeyAction
    {
        public void RunAction(IEvsatorMonitor monitor)

        {
            RunAction(monitor, HotkeyOptions.Default);
        }
        public void RunAction(IEvsatorMonitor monitor, HotkeyOptions options)
        {
            // ホットキー画像が表示される時間が0.2秒なので、0.2秒前に実行
            Thread.Sleep(options.HotkeyDelay.Duration);
            if (monitor.IsPowerOnAndSignalNotUnknown)
            {
                // OSDが表示されていれば消す
                monitor.HideOSD();
            }
            else
            {
                monitor.Power = Condition.Off;
                Thread.Sleep(200); //NOTE: このタイミングで再アクティブ化するとたまにモニタに認識されないことがある。
                monitor.Power = Condition.On;
                Thread.Sleep(3500); // OSDが表示されるのを待つ
            }

            if (InputPortScreen is EVActiveWindow compact_view_screen && monitor.IsActiveWindowSupported)
            {
                EVActiveWindow current_active_window;

                try
                {
                    current_active_window = monitor.ActiveWindow;
                }
                catch (EmcException e) when (e.Detail == EmError.UnsupportedInModeSkipFlagCheck)
                {
                    // Some modes reject reading the active window. Treating it as Screen1 means a
                    // switch is sent unless Screen1 is the target.
                    current_active_window = EVActiveWindow.Screen1;
                }

                if (current_active_window != compact_view_screen)
                    monitor.ActiveWindow = compact_view_screen;
            }

            // OSDを表示させた後にInputを切り替える
            monitor.InputPort = Port.ToEmcInputPort();
        }
    }

    /// <summary>
    /// UsbCommandInputPortをZenlaLio.Emc.InputPortに変換する拡張メソッドを提供します。
    /// </summary>
    internal static class UsbCommandInputPortExtension
    {
        /// <summary>
        /// UsbCommandInputPortをZenlaLio.Emc.InputPortに変換します。
        /// </summary>
        /// <param name="port">UsbCommandInputPort</param>
        /// <returns>ZenlaLio.Emc.InputPort</returns>
        public static InputPort ToEmcInputPort(this UsbCommandInputPort port)
        {
            // Ports without a mapping become InputPort.Unknown rather than throwing.
            return port switch
            {
                UsbCommandInputPort.DSUB1 => InputPort.Dsub1,
                UsbCommandInputPort.DSUB2 => InputPort.Dsub2,
                UsbCommandInputPort.DVI1 => InputPort.Dvi1,
                UsbCommandInputPort.DVI2 => InputPort.Dvi2,
                UsbCommandInputPort.DP1 => InputPort.Dp1,
                UsbCommandInputPort.DP2 => InputPort.Dp2,
                UsbCommandInputPort.HDMI1 => InputPort.Hdmi1,
                UsbCommandInputPort.HDMI2 => InputPort.Hdmi2,
                _ => InputPort.Unknown,
            };
        }
    }

}
