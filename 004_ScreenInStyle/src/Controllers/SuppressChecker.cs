/*
 * Reports suppression while the window controller's isSetting() is true or the update wizard is
 * active.
 */
using ScreenInStyleCommon.Common;

namespace ScreenInStyle.Controllers
{
    public class SuppressChecker : ISuppressChecker
    {
        public bool Suppressed => App.appController.windowController.isSetting() || App.appController.softwareUpdateWizardManager.IsWizardActive;
    }
}
