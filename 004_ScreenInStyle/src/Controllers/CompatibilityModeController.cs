/*
 * Keeps a snapshot of the allowUseCompatibilityMode setting and refreshes every monitor report
 * when the live setting no longer matches it. KeepAllowUseCompatibilityMode must run before the
 * setting can change, and ConfirmCompatibilityModeOn afterwards.
 */
using log4net;
using System.Linq;
using System.Windows;
using System.Net.NetworkInformation;

namespace ScreenInStyle.Controllers
{
    public class CompatibilityModeController
    {
        private bool _allowUseCompatibilityModeTemp;

        public CompatibilityModeController()
        {
            _allowUseCompatibilityModeTemp = false;
        }

        public void KeepAllowUseCompatibilityMode()
        {
            _allowUseCompatibilityModeTemp = App.appController.settingController.otherConfig.allowUseCompatibilityMode;
            return;
        }

        public void ConfirmCompatibilityModeOn()
        {
            // The comparison catches a change in either direction, so switching the setting on or
            // off both trigger the full refresh.
            if (App.appController.settingController.otherConfig.allowUseCompatibilityMode != _allowUseCompatibilityModeTemp)
            {
                App.appController.logController.logger.Debug("changed allowUseCompatibilityMode is true");
                App.appController.monitorController.refreshMonitors(MonitorController.ReportType.All);
            }
        }
    }
}
