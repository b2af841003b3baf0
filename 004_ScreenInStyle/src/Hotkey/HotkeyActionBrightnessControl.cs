/*
 * Steps a monitor's brightness up or down by a fixed amount when a hotkey fires, then shows a
 * brightness OSD on the monitor's first associated screen. RunAction returns early when auto eco
 * view is not off or brightness can't be adjusted in the current fine-contrast mode. Otherwise it
 * clamps the stepped value to the monitor's range and writes it only if it changed. The OSD is
 * still shown at a limit.
 */
using System;
using System.Linq;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Contents.HotkeyOsd;

namespace ScreenInStyle.Hotkey
{
    internal record HotkeyActionBrightnessControl(
        BrightnessControlType Type,
        IOsdManager OsdManager) : IHotkeyAction
    {
        public void RunAction(IEvsatorMonitor monitor)
        {
            RunAction(monitor, HotkeyOptions.Default);
        }

        public void RunAction(IEvsatorMonitor monitor, HotkeyOptions options)
        {
            if ((monitor.AutoEcoView is not Condition.Off) ||
                !monitor.IsColorParamAdjustable(monitor.FineContrast, ColorParams.Brightness))
                return;

            (uint brightness_min, uint brightness_max) = monitor.BrightnessRange;
            int current_brightness = (int)monitor.Brightness;
            int step = GetStep();
            // Example: at 95 in a 0 to 100 range, Increase gives 105, clamped to 100.
            // DecreaseSmall at 1 gives -1, clamped to 0.
            int new_brightness = (int)Math.Clamp(current_brightness + step, brightness_min, brightness_max);

            if (new_brightness != current_brightness)
                monitor.Brightness = (uint)new_brightness;

            ShowOsd(monitor, new_brightness, brightness_min, brightness_max);
        }

        private int GetStep()
        {
            return Type switch
            {
                BrightnessControlType.Increase => 10,
                BrightnessControlType.Decrease => -10,
                BrightnessControlType.IncreaseSmall => 2,
                BrightnessControlType.DecreaseSmall => -2,
                _ => 0
            };
        }

        private void ShowOsd(IEvsatorMonitor monitor, int brightness, uint brightness_min, uint brightness_max)
        {
            Screen? screen = monitor.AssociatedScreens.FirstOrDefault();

            if (screen is null)
                return;

            // Scales the value to 0..1 within the range, so 35 in 0 to 100 shows as 35 and 0.35.
            double normalized_brightness = (brightness - (double)brightness_min) / (brightness_max - brightness_min);

            OsdManager.ShowOsd(OsdType.Brightness, (int)(normalized_brightness * 100), normalized_brightness, TimeSpan.FromSeconds(3), screen);
        }
    }
}
