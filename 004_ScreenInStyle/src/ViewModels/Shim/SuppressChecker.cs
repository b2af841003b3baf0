/*
 * Reports suppressed exactly when the window controller's isSetting() returns true.
 */
using ScreenInStyleCommon.Common;

namespace ScreenInStyle.ViewModels.Shim
{
    public class SuppressChecker : ISuppressChecker
    {
        public bool Suppressed => App.appController.windowController.isSetting();
    }
}
