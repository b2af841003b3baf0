/*
 * Builds the list of monitors that My Color settings work on, in the order the caller should use.
 * When AutoEcoView sync is on in the app settings, the order comes from a MyColorSettingController
 * created by this class, and each monitor is wrapped in EvsatorMonitorShim. Otherwise the
 * supported controllable monitors from the monitor service are sorted so that the one matching the
 * saved My Color configuration comes first.
 */
using ScreenInStyle.AppSettings;
using ScreenInStyle.Controllers;
using ScreenInStyle.ViewModels.Shim;
using System.Collections.Generic;
using System.Linq;

namespace ScreenInStyle.MyColor
{
    public class MyColorMonitorProvider : IMyColorMonitorProvider
    {
        private readonly MyColorSettingController _myColorSettingController;
        private readonly IMonitorService _monitorService;
        private readonly IAppSettingsService _settingService;

        public MyColorMonitorProvider(IMonitorService monitor_service, IAppSettingsService setting_service)
        {
            _myColorSettingController = new MyColorSettingController();
            _monitorService = monitor_service;
            _settingService = setting_service;
        }

        /// <summary>
        /// Example with AutoEcoView sync off and a saved configuration of product B, serial 2: the
        /// monitors (A,3), (B,2) and (A,1) come back as (B,2), (A,1), (A,3). With no saved
        /// configuration nothing matches, so the list is just sorted by product and then by serial.
        /// </summary>
        public List<IEvsatorMonitor> GetSortedMonitors()
        {
            var multiMonitorSetting = _settingService.Settings.MultiMonitorSync;
            var myColorConfiguration = _settingService.Settings.MyColor.Configuration;

            if (multiMonitorSetting.SyncAutoEcoView) // When AutoEcoView is Synced, apply it following order
            {
                return _myColorSettingController.getAutoEcoViewPrioritySortedMonitors().Select(monitor =>
                {
                    return new EvsatorMonitorShim(monitor) as IEvsatorMonitor;
                }).ToList();
            }

            // always return sorted by product, serial order
            return _monitorService.SupportedControllableMonitors
                .OrderBy(x => x.Product == myColorConfiguration?.Product && x.Serial == myColorConfiguration?.Serial ? 0 : 1) // set the selected item to first
                .ThenBy(x => x.Product) // then sort by name
                .ThenBy(x => x.Serial) // then sort by serial
                .ToList();
        }
    }
}
