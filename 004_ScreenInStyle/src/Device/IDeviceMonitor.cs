/*
 * Exposes only device-change and screen-change events, with no start or stop methods.
 */
namespace ScreenInStyle.Device;

public interface IDeviceMonitor
{
    event EventHandler<DeviceChangedEventArgs>? DeviceChanged;

    event EventHandler<ScreenChangedEventArgs>? ScreenChanged;
}
