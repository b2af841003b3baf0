using System.Threading.Tasks;

namespace ScreenInStyle.Models
{
    /// <summary>
    /// Guides offered on the Windows guide page.
    /// </summary>
    public enum GuideType
    {
        Resolution,
        PowerOptions,
        ScreenSaver,
        NetowrkConnection,
        TextSize,
        SleepPassword,
        SoundDevice,
        WindowsTipsOnEvsatorSite,
    }

    /// <summary>
    /// Opens the Windows settings and the online guide for the Windows guide page.
    /// </summary>
    public interface IGuideNavigator
    {
        void OpenResoltionSetting();
        void OpenPowerOptionsSetting();
        void OpenScreenSaverSetting();
        void OpenNetworkConnectionSetting();
        void OpenTextSizeSetting();
        void OpenSleepPasswordSetting();
        void OpenSoundDeviceSetting();
        Task<bool> OpenWindowsTipsOnEvsatorSite();
    }
}
