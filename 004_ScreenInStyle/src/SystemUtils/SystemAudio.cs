using System.Text.RegularExpressions;
using ScreenInStyle.Mac.Framework.CoreAudio;
using ScreenInStyle.MonitorManagement;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.SystemUtils;

/// <summary>
/// The system's audio output, read through CoreAudio.
/// </summary>
internal class SystemAudio(IMonitorDataCollector monitor_data_collector) : ISystemAudio
{
    /// <summary>
    /// The monitor whose speakers are the default output device, or null when the output is not a
    /// monitor. A display's audio device UID ends with "{vendor-product-serial}" of its EDID (hex),
    /// which is matched against the screens' product codes.
    /// </summary>
    public IMonitor? GetCurrentAudioOutputMonitor()
    {
        CoreAudio.AudioObjectGetPropertyData(AudioObjectID.SystemObject,
            new AudioObjectPropertyAddress(AudioObjectPropertySelector.DefaultOutputDevice, AudioObjectPropertyScope.Global, AudioObjectPropertyElement.Main),
            out AudioObjectID device);

        var status = CoreAudio.AudioObjectGetPropertyData(device,
            new AudioObjectPropertyAddress(AudioObjectPropertySelector.DeviceUID, AudioObjectPropertyScope.Global, AudioObjectPropertyElement.Main),
            out string uid);
        if (!status.IsSuccessful)
        {
            return null;
        }

        var match = Regex.Match(uid, @"\{([0-9A-Fa-f]+)-([0-9A-Fa-f]+)-([0-9A-Fa-f]+)\}");
        if (!match.Success)
        {
            return null;
        }
        var product_code = Convert.ToUInt32(match.Groups[2].Value, 16);

        var screen = monitor_data_collector.AllScreens().FirstOrDefault(x => x.EdidInfo.ProductCode == product_code);
        return screen == null ? null : new MonitorIdentifier(screen.EdidInfo.Serial, screen.EdidInfo.Product);
    }
}
