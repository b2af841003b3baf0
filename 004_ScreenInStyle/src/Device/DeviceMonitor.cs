/*
 * Exposes device and screen change notifications by handing subscriptions straight to an injected
 * IDeviceChangeDetector, and starts or stops that detector. The extension methods turn both events
 * into observables that carry only the event arguments. Events arrive only between Start and Stop,
 * because the detector produces them only while it is initialized.
 */
using System.Reactive.Linq;

namespace ScreenInStyle.Device;

public class DeviceMonitor : IDeviceMonitor, IScreenInStyleFunctionService
{
    public event EventHandler<DeviceChangedEventArgs>? DeviceChanged
    {
        // Handlers are attached to the detector itself, so the sender that subscribers see is the
        // detector and not this monitor.
        add { change_detector_.DeviceChanged += value; }
        remove { change_detector_.DeviceChanged -= value; }
    }

    public event EventHandler<ScreenChangedEventArgs>? ScreenChanged
    {
        add { change_detector_.ScreenChanged += value; }
        remove { change_detector_.ScreenChanged -= value; }
    }

    public DeviceMonitor(IDeviceChangeDetector change_detector)
    {
        change_detector_ = change_detector;
    }

    public void Start()
    {
        // Initialization is delegated entirely to the detector, including its guard against
        // repeated calls.
        change_detector_.Initialize();
    }

    public void Stop()
    {
        change_detector_.Terminate();
    }

    private IDeviceChangeDetector change_detector_;
}

public static class IDeviceMonitorExtensions
{
    /// <summary>
    /// IObservableプロパティを提供
    /// </summary>
    public static IObservable<DeviceChangedEventArgs> DeviceChangedAsObservable(this IDeviceMonitor instance)
    {
        // Each subscription attaches its own handler and removes it on dispose, and Select drops
        // the sender.
        return Observable.FromEventPattern<DeviceChangedEventArgs>(
                h => instance.DeviceChanged += h,
                h => instance.DeviceChanged -= h)
            .Select(e => e.EventArgs);
    }

    /// <summary>
    /// IObservableプロパティを提供
    /// </summary>
    public static IObservable<ScreenChangedEventArgs> ScreenChangedAsObservable(this IDeviceMonitor instance)
    {
        return Observable.FromEventPattern<ScreenChangedEventArgs>(
                h => instance.ScreenChanged += h,
                h => instance.ScreenChanged -= h)
            .Select(e => e.EventArgs);
    }
}

public record DeviceChangedEventArgs(EventType Type);

/// <summary>
/// Carries no data; it only signals that the screen setup changed.
/// </summary>
public record ScreenChangedEventArgs
{
    public ScreenChangedEventArgs()
    {
    }
}
