/*
 * Exposes monitor detection to the application by forwarding the registry's and the state
 * observer's events and lists. Start runs a first detection, then merges device and screen change
 * notifications and handles each burst after two seconds of quiet. Registry work is queued through
 * worker_ and awaited. A full detection stops the state observer, rebuilds the registry, and then
 * restarts the observer on the new supported monitors.
 */
using NLog;
using ScreenInStyle.Common;
using ScreenInStyle.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace ScreenInStyle.MonitorManagement
{
	internal class MonitorService : IScreenInStyleFunctionService, IMonitorService
	{
		/// <summary>
		/// Subscribers are attached straight to the registry's event, so the handler's sender is
		/// the registry rather than this service.
		/// </summary>
		public event EventHandler? MonitorsChanged
		{
			add => monitor_registry_.MonitorsChanged += value;
			remove => monitor_registry_.MonitorsChanged -= value;
		}

		public event EventHandler? ScreensChanged
		{
			add => monitor_registry_.ScreensChanged += value;
			remove => monitor_registry_.ScreensChanged -= value;
		}

		public event EventHandler<IEnumerable<ChangedState>>? MonitorStateChanged
		{
			add => monitor_state_observer_.MonitorStateChanged += value;
			remove => monitor_state_observer_.MonitorStateChanged -= value;
		}

		public IEnumerable<IGeneralMonitor> AllMonitors => monitor_registry_.AllMonitors;
		public IEnumerable<IEvsatorMonitor> SupportedControllableMonitors => monitor_registry_.SupportedControllableMonitors;

		public MonitorService(
			IDeviceMonitor device_monitor,
			IMonitorRegistry monitor_registry,
			IMonitorStateObserver monitor_state_observer)
		{
			device_monitor_ = device_monitor;
			monitor_registry_ = monitor_registry;
			monitor_state_observer_ = monitor_state_observer;
		}

		public void Start()
		{
			// The returned task is not awaited, so Start returns before the first detection
			// finishes.
			StartMonitorDetection();

			var stream = device_monitor_.DeviceChangedAsObservable()
				.Do(x => logger_.Info("Detected device changes"))
				.Select(_ => EventType.DeviceChanged)
				.Merge(
					device_monitor_.ScreenChangedAsObservable()
					.Do(x => logger_.Info("Detected screen changes"))
					.Select(_ => EventType.ScreenChanged)
				);
			// Events arriving within two seconds of each other are handled together as one batch.
			stream.BufferUntilInactive(TimeSpan.FromSeconds(2))
				.Subscribe(async x =>
				{
					// A device change takes priority, and the full detection it runs also raises
					// ScreensChanged, so a separate screen refresh is not needed.
					if (x.Any(a => a == EventType.DeviceChanged))
					{
						await StartMonitorDetection().ConfigureAwait(false);
					}
					else if (x.Any(c => c == EventType.ScreenChanged))
					{
						await RefreshScreens().ConfigureAwait(false);
					}
				}).AddTo(disposables_);
		}

		public void Stop()
		{
			monitor_state_observer_.Stop();
			// Clear disposes the change subscription and empties the collection, so a later Start
			// can subscribe again.
			disposables_.Clear();
		}

		public async Task StartMonitorDetection()
		{
			// The observer is stopped before the rebuild so it does not watch monitor objects that
			// are being replaced.
			monitor_state_observer_.Stop();

			await worker_.Add(() =>
			{
				monitor_registry_.FindMonitors();
			}).ConfigureAwait(false);

			SetupMonitorStateObserver();

			monitor_state_observer_.Start();
		}

		public async Task RefreshScreens()
		{
			await worker_.Add(() =>
			{
				monitor_registry_.RefreshScreens();
			}).ConfigureAwait(false);
		}

		public Task ScheduleTask(Action<IEnumerable<IEvsatorMonitor>> task)
		{
			return worker_.Add(() =>
			{
				// The task receives the supported list as it is when the queued work runs, not
				// when it is scheduled.
				task.Invoke(monitor_registry_.SupportedControllableMonitors);
			});
		}

		public void IgnoreObserverStateChanges(IEnumerable<IEvsatorMonitor> monitors, IEnumerable<ObserveStates> states)
		{
			monitor_state_observer_.IgnoreStateChanges(monitors, states);
		}

		private void SetupMonitorStateObserver()
		{
			monitor_state_observer_.SetObserveMonitors(monitor_registry_.SupportedControllableMonitors);
		}

		private enum EventType
		{
			DeviceChanged,
			ScreenChanged,
		}

		private static readonly NLog.ILogger logger_ = NLog.LogManager.GetCurrentClassLogger();

		private readonly IDeviceMonitor device_monitor_;
		private readonly IMonitorRegistry monitor_registry_;
		private readonly IMonitorStateObserver monitor_state_observer_;
		private readonly TaskWorker worker_ = new();
		private readonly CompositeDisposable disposables_ = new();
	}

	public static class IMonitorServiceExtension
	{
		/// <summary>
		/// These wrappers turn the events into observables and drop the sender, passing either an
		/// empty argument or the list of changes.
		/// </summary>
		public static IObservable<EventArgs> MonitorsChangedAsObservable(this IMonitorService ms) =>
			Observable.FromEventPattern(h => ms.MonitorsChanged += h, h => ms.MonitorsChanged -= h)
				.Select(_ => EventArgs.Empty);

		public static IObservable<EventArgs> ScreensChangedAsObservable(this IMonitorService ms) =>
			Observable.FromEventPattern(h => ms.ScreensChanged += h, h => ms.ScreensChanged -= h)
				.Select(_ => EventArgs.Empty);

		public static IObservable<IEnumerable<ChangedState>> MonitorStateChangedAsObservable(this IMonitorService ms) =>
			Observable.FromEventPattern<IEnumerable<ChangedState>>(h => ms.MonitorStateChanged += h, h => ms.MonitorStateChanged -= h)
				.Select(e => e.EventArgs);
	}

}
