using ScreenInStyle.Models;
using System.Linq;

namespace ScreenInStyle.ViewModels.Shim
{
    /// <summary>
    /// Applies the power settings to Windows and the monitors.
    /// </summary>
    public interface ISystemPowerService
    {
        /// <summary>
        /// Re-reads the Windows power timers into the PC information.
        /// </summary>
        void UpdatePowerSettings();

        /// <summary>
        /// Applies the stored power settings; sensorMonitor is the monitor whose EcoView Sense is used.
        /// </summary>
        void ApplySetting(Monitor sensorMonitor);
    }

    /// <summary>
    /// The PC's settings as Windows reports them.
    /// </summary>
    public interface ISystemSettingService
    {
        Pc Pc { get; }
    }

    public class SystemPowerServiceShim : ISystemPowerService
    {
        public void UpdatePowerSettings()
        {
            App.appController.pcController.getPcInfo(false);
        }

        public void ApplySetting(Monitor sensorMonitor)
        {
            var powerConfig = App.appController.settingController.powerConfig;
            if (powerConfig.monitorOffTimer != null && powerConfig.lockTimer != null && powerConfig.sleepTimer != null)
            {
                App.appController.powerController.setTimers((uint)powerConfig.monitorOffTimer, (uint)powerConfig.lockTimer, (uint)powerConfig.sleepTimer);
            }
            App.appController.powerController.updateDesktopShortcut(powerConfig.monitorOffDesktopShortcut);

            // Only the chosen sensor monitor keeps EcoView Sense on, so the sync has one source.
            if (powerConfig.ecoViewSenseSync && sensorMonitor != null)
            {
                var monitorController = App.appController.monitorController;
                foreach (var monitor in monitorController.monitorSupportedEcoViewSenseList())
                {
                    bool isSensor = monitor.serial == sensorMonitor.serial && monitor.product == sensorMonitor.product;
                    monitorController.setEcoViewSense(monitor.serial, monitor.product, isSensor);
                }
            }
        }
    }

    public class SystemSettingServiceShim : ISystemSettingService
    {
        public Pc Pc => App.appController.pcController.pc;
    }
}
