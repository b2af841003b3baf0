/*
 * Applies a saved multi-window (split display) layout to a monitor when a hotkey fires, and gives
 * the record value equality over all its settings, including the port list. RunAction first checks
 * that the chosen mode supports the layout and throws NotSupportedException if not. It then waits
 * for the hotkey delay and power-cycles the monitor if it is off or has no known signal. The
 * layout details are written before the mode, because changing the mode resets the added input
 * ports.
 */
using static ZenlaLio.Emc;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.Hotkey
{
    public record HotkeyActionMultiWindowLayout(SplitDisplayMode DisplayMode,
        SplitDisplayLayout DisplayLayout,
        uint UsbWindow,
        uint SoundWindow,
        SplitDisplayPosition? PinPPosition,
        SplitDisplaySize? PinPSize,
        List<int> Ports,
        bool? IsSplitDisplaySettingsUsbWindowSupported) : IHotkeyAction
    {
        public void RunAction(IEvsatorMonitor monitor)
        {
            RunAction(monitor, HotkeyOptions.Default);
        }

        public void RunAction(IEvsatorMonitor monitor, HotkeyOptions options)
        {
            var available = monitor.AvailableSplitDisplayLayouts;
            if (!available.ContainsKey(DisplayMode) || !available[DisplayMode].HasFlag(DisplayLayout))
            {
                throw new NotSupportedException("The DisplayLayout is not supported.");
            }
            // ホットキー画像が表示される時間が0.2秒なので、0.2秒前に実行
            Thread.Sleep(options.HotkeyDelay.Duration);

            if (!monitor.IsPowerOnAndSignalNotUnknown)
            {
                monitor.Power = Condition.Off;
                Thread.Sleep(200); //NOTE: このタイミングで再アクティブ化するとたまにモニタに認識されないことがある。
                monitor.Power = Condition.On;
                Thread.Sleep(3500); // OSDが表示されるのを待つ
            }

            // A missing PinP size or position falls back to the enum's default value.
            var setting = new SplitDisplaySettings(DisplayLayout, PinPSize ?? default, PinPPosition ?? default, UsbWindow, SoundWindow);
            // Ports are stored as ints and cast to UsbCommandInputPort before mapping, so numbers
            // without a mapping become InputPort.Unknown.
            var ports = Ports.Select(x => ((UsbCommandInputPort)x).ToEmcInputPort());
            monitor.SetSplitDisplaySettings(DisplayMode, new SplitDisplayLayoutDetail(setting, ports));

            // マルチウィンドウを適用してから、マルチウィンドウ モードを変更する必要がある。
            // マルチウィンドウ モードを変更すると、マルチウィンドウに追加した入力ポートが
            // リセットされる。
            monitor.SplitDisplayMode = DisplayMode;
        }

        /// <summary>
        /// Replaces record equality so Ports is compared by contents rather than by list reference.
        /// IsSplitDisplaySettingsUsbWindowSupported takes no part in the comparison.
        /// </summary>
        public virtual bool Equals(HotkeyActionMultiWindowLayout? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return DisplayMode == other.DisplayMode &&
                DisplayLayout == other.DisplayLayout &&
                UsbWindow == other.UsbWindow &&
                SoundWindow == other.SoundWindow &&
                PinPPosition == other.PinPPosition &&
                PinPSize == other.PinPSize &&
                Ports.SequenceEqual(other.Ports);
        }

        public override int GetHashCode()
        {
            int hash = HashCode.Combine(DisplayMode, DisplayLayout, UsbWindow, SoundWindow, PinPPosition, PinPSize);
            foreach (int port in Ports)
            {
                HashCode.Combine(hash, port);
            }
            return hash;
        }
    }
}
