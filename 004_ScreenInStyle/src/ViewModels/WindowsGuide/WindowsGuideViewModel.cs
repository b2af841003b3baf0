/*
 * Opens Windows setting guides chosen by GuideType through the injected navigator, and shows a
 * connection error when the online tips page cannot be opened. The CommunityToolkit generators
 * turn the field into a ConnectionError property and the marked methods into EnterCommand,
 * ExitCommand and OpenGuideCommand.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.Models;
using System.Threading.Tasks;

namespace ScreenInStyle.ViewModels.WindowsGuide
{
    public partial class WindowsGuideViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool connectionError;

        private IGuideNavigator navigator_;

        public WindowsGuideViewModel(IGuideNavigator navigator)
        {
            navigator_ = navigator;
        }

        [RelayCommand]
        private void Enter()
        {
            resetInfoPanel();
        }

        [RelayCommand]
        private void Exit()
        {

        }

        [RelayCommand]
        private async Task OpenGuideAsync(GuideType type)
        {
            // Clears any previous error before each open, so a stale message disappears even for
            // guides that cannot fail.
            resetInfoPanel();

            switch (type)
            {
                case GuideType.Resolution:
                    navigator_.OpenResoltionSetting();
                    break;
                case GuideType.PowerOptions:
                    navigator_.OpenPowerOptionsSetting();
                    break;
                case GuideType.ScreenSaver:
                    navigator_.OpenScreenSaverSetting();
                    break;
                case GuideType.NetowrkConnection:
                    navigator_.OpenNetworkConnectionSetting();
                    break;
                case GuideType.TextSize:
                    navigator_.OpenTextSizeSetting();
                    break;
                case GuideType.SleepPassword:
                    navigator_.OpenSleepPasswordSetting();
                    break;
                case GuideType.SoundDevice:
                    navigator_.OpenSoundDeviceSetting();
                    break;
                // Only this case awaits the navigator and reads a result; a false result sets
                // ConnectionError. GuideType values with no case do nothing.
                case GuideType.WindowsTipsOnEvsatorSite:
                    var success = await navigator_.OpenWindowsTipsOnEvsatorSite();
                    ConnectionError = !success;
                    break;
            }
        }

        private void resetInfoPanel()
        {
            ConnectionError = false;
        }
    }
}
