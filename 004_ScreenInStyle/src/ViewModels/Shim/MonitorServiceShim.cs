/*
 * Exposes the monitor controller's lists and EcoView Sense state as IEvsatorMonitor shims, starts
 * monitor detection, lets callers await the end of detection, and relays the controller's
 * MonitorChanged event as a standard EventHandler event. Each property queries the controller when
 * read, and the Select results are lazy, so every enumeration builds fresh shims.
 */
using ScreenInStyle.Common;
using ScreenInStyle.Controllers;
using ScreenInStyle.Models;
using ScreenInStyleCommon.MonitorManagement;
using System.Runtime.CompilerServices;
using System.Threading;
using Monitor = ScreenInStyle.Models.Monitor;

namespace ScreenInStyle.ViewModels.Shim;

public interface IMonitorService
{
    IEnumerable<IEvsatorMonitor> SupportedControllableMonitors { get; }
    IEnumerable<IEvsatorMonitor> SupportedEcoViewSenseMonitors { get; }
    uint EcoViewSenseOnMonitorCount { get; }
    IEvsatorMonitor? EcoViewSenseOnMonitor { get; }

    event EventHandler? MonitorsChanged;

    Task StartMonitorDetection();
    Task WaitForMonitorDetectionIdleAsync(CancellationToken cancellationToken);
}

public class MonitorServiceShim : IMonitorService
{
    public IEnumerable<IEvsatorMonitor> SupportedControllableMonitors => App.appController.monitorController.supportedMonitorList().Select(m => new EvsatorMonitorShim(m));
    public IEnumerable<IEvsatorMonitor> SupportedEcoViewSenseMonitors => App.appController.monitorController.monitorSupportedEcoViewSenseList().Select(m => new EvsatorMonitorShim(m));
    public uint EcoViewSenseOnMonitorCount => App.appController.monitorController.ecoViewSenseOnMonitorCount();
    public IEvsatorMonitor? EcoViewSenseOnMonitor => App.appController.monitorController.ecoViewSenseOnMonitor() is Monitor m ? new EvsatorMonitorShim(m) : null;

    /// <summary>
    /// モニター検出要求
    /// </summary>
    public async Task StartMonitorDetection()
    {
        // Runs refreshMonitors with ReportType.All on the thread pool, so the caller is not
        // blocked while detection runs.
        await Task.Run(() => App.appController.monitorController.refreshMonitors(MonitorController.ReportType.All));
    }

    public Task WaitForMonitorDetectionIdleAsync(CancellationToken cancellationToken)
    {
        MonitorController monitorController = App.appController.monitorController;

        if (!monitorController.isMonitorDetectionPendingOrRunning)
        {
            return Task.CompletedTask;
        }

        // RunContinuationsAsynchronously keeps awaiting code from running inline inside the
        // MonitorChanged raise or the cancellation callback.
        TaskCompletionSource<object?> completion = new(TaskCreationOptions.RunContinuationsAsynchronously);

        MonitorController.MonitorChangedDelegate? adapted = null;
        CancellationTokenRegistration registration = default;

        void Cleanup()
        {
            if (adapted is not null)
            {
                monitorController.MonitorChanged -= adapted;
                adapted = null;
            }

            registration.Dispose();
        }

        void adaptEventHandler(object? sender, EventArgs e)
        {
            // Events raised while detection is still pending or running are ignored; the wait ends
            // on the first event seen after detection goes idle.
            if (monitorController.isMonitorDetectionPendingOrRunning)
            {
                return;
            }

            Cleanup();
            completion.TrySetResult(null);
        }

        adapted = adaptEventHandler;

        // The token is registered before subscribing. If it is already cancelled, the callback
        // runs at once, the task is cancelled, and the check below returns without subscribing.
        registration = cancellationToken.Register(() =>
        {
            Cleanup();
            completion.TrySetCanceled(cancellationToken);
        });

        if (completion.Task.IsCompleted)
        {
            return completion.Task;
        }

        monitorController.MonitorChanged += adapted;

        // Rechecks after subscribing, in case detection finished before the handler was attached
        // and no further event will arrive. TrySetResult lets whichever path ends first win.
        if (!monitorController.isMonitorDetectionPendingOrRunning)
        {
            Cleanup();
            completion.TrySetResult(null);
            return completion.Task;
        }

        return completion.Task;
    }

    // ============  イベント ============
    private readonly Dictionary<EventHandler, MonitorController.MonitorChangedDelegate> _handlerMap = new();

    public event EventHandler? MonitorsChanged {
        add
        {
            if (value is null) return;
            // Each handler is wrapped in an adapter and remembered by handler, so remove can
            // unsubscribe the same adapter instance; null handlers are ignored.
            MonitorController.MonitorChangedDelegate adapter = (sender, e) => value(sender, e);
            _handlerMap[value] = adapter;
            App.appController.monitorController.MonitorChanged += adapter;
        }
        remove
        {
            if (value is null) return;
            // Handlers never added through this instance are not found, and nothing is removed.
            if (_handlerMap.TryGetValue(value, out var adapter))
            {
                App.appController.monitorController.MonitorChanged -= adapter;
                _handlerMap.Remove(value);
            }
        }
    }
}
