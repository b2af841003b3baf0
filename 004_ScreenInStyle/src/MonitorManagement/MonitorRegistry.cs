/*
 * Builds and keeps the list of connected monitors by matching screens to monitors on serial and
 * product. USB-reported monitors become controllable monitors with a capability and their matched
 * screens, and every remaining screen is grouped into EDID-only general monitors. FindMonitors
 * rebuilds everything under a lock, sets up supported USB monitors, logs the result and then
 * raises MonitorsChanged and ScreensChanged. RefreshScreens keeps the existing monitors and only
 * reassigns screens, adding or dropping EDID-only monitors. Both lists read as empty until a
 * rebuild has completed.
 */
using ZenlaLio;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Device;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScreenInStyle.MonitorManagement
{
	internal class MonitorRegistry : IMonitorRegistry
	{
		public event EventHandler? MonitorsChanged;
		public event EventHandler? ScreensChanged;

		public System.Collections.ObjectModel.ReadOnlyCollection<IGeneralMonitor> AllMonitors
		{
			get
			{
				// monitor_accessible_ is false before the first detection, while a rebuild is
				// running, and after a rebuild that threw, so callers get an empty list instead of
				// a partial one.
				if (!monitor_accessible_)
				{
					return new List<IGeneralMonitor>().AsReadOnly();
				}
				// A new list is built on each call, with USB monitors first and then EDID-only
				// monitors.
				var ret = new List<IGeneralMonitor>();
				ret.AddRange(usb_monitors_);
				ret.AddRange(edid_monitors_);
				return ret.AsReadOnly();
			}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<IEvsatorMonitor> SupportedControllableMonitors
		{
			get
			{
				if (!monitor_accessible_)
				{
					return new List<IEvsatorMonitor>().AsReadOnly();
				}
				var ret = new List<IEvsatorMonitor>();
				// Only USB monitors can be listed here, and only those reporting IsSupported.
				ret.AddRange(usb_monitors_.Where(m => m.IsSupported));
				return ret.AsReadOnly();
			}
		}

		public MonitorRegistry(
			IMonitorDataCollector monitor_data_collector,
			IMonitorCapabilityService monitor_capability,
			IAppSettingsService app_settings_service,
			IMonitorInstanceFactory monitor_instance_factory)
		{
			monitor_data_collector_ = monitor_data_collector;
			monitor_capability_ = monitor_capability;
			app_settings_service_ = app_settings_service;
			monitor_instance_factory_ = monitor_instance_factory;
		}

		public void FindMonitors()
		{
			logger_.Info($"Start monitor detection.");
			try
			{
				// An exception inside the rebuild leaves monitor_accessible_ false and raises no
				// events, so both lists stay empty until a later detection succeeds.
				FindAllMonitors();
			}
			catch (Exception e)
			{
				logger_.Error(e, "Monitor detection failed.");
			}
		}

		public void RefreshScreens()
		{
			// After a failed detection AllMonitors is empty, so every screen would be added again
			// as a new EDID-only monitor on each refresh.
			if (!monitor_accessible_)
			{
				return;
			}

			var all_screens = monitor_data_collector_.AllScreens();

			// 既存の画面を更新する
			var already_added_screens = new List<Screen>();
			foreach (var monitor in AllMonitors)
			{
				// A screen belongs to a monitor only when both its EDID serial and product equal
				// the monitor's.
				var target_screens = all_screens
					.Where(x => x.EdidInfo.Serial == monitor.Serial && x.EdidInfo.Product == monitor.Product);
				monitor.RefreshAssociatedScreens(target_screens);
				already_added_screens.AddRange(target_screens);
			}

			// グラフィックボードを変更した場合は新しい画面が表示されるので、それを追加する
			var edid_only_screens = all_screens.Except(already_added_screens).ToList();
			// Screens no existing monitor claimed, such as those behind a new graphics board, are
			// grouped into new EDID-only monitors.
			var edid_monitors = FindEdidMonitors(edid_only_screens);
			edid_monitors_.AddRange(edid_monitors);

			// 接続されていない画面を削除する
			edid_monitors_.RemoveAll(x => x.AssociatedScreens.Count == 0);

			ScreensChanged?.Invoke(this, EventArgs.Empty);
		}

		private void FindAllMonitors()
		{
			// The lock keeps two rebuilds from clearing and filling the lists at the same time.
			lock (monitor_locker_)
			{
				monitor_accessible_ = false;
				usb_monitors_.Clear();
				edid_monitors_.Clear();

				var all_screens = monitor_data_collector_.AllScreens().ToList();
				var (used_usb_monitors, edid_only_screens) = FindUsbMonitors(all_screens);
				var edid_monitors = FindEdidMonitors(edid_only_screens);

				usb_monitors_.AddRange(used_usb_monitors);
				edid_monitors_.AddRange(edid_monitors);

				SetupMonitors();
				LogMonitors();

				monitor_accessible_ = true;
			}

			// The events are raised after the lock is released and after monitor_accessible_ is
			// true, so handlers can read the new lists.
			MonitorsChanged?.Invoke(this, EventArgs.Empty);
			ScreensChanged?.Invoke(this, EventArgs.Empty);
		}

		private (List<IEvsatorMonitor>, List<Screen>) FindUsbMonitors(List<Screen> all_screens)
		{
			var used_screens = new List<Screen>();
			var info_monitors = monitor_data_collector_.FindAllUsbMonitors()
				.Select((monitor_info) =>
				{
					try
					{
						var (product, serial) = monitor_info;
						var screens = all_screens
							.Where(x => x.EdidInfo.Serial == serial && x.EdidInfo.Product == product);
						var capability = monitor_capability_.GetMonitorCapability(product, serial);
						// The screens are added before the factory call, so if creation throws,
						// those screens still count as used and do not become EDID-only monitors.
						used_screens.AddRange(screens);
						return monitor_instance_factory_.CreateEvsatorMonitor(serial, product, capability, screens);
					}
					catch (Exception e)
					{
						logger_.Error(e, "An error happened while monitor detection.");
						// A failure drops only this monitor from the result, and the remaining USB
						// monitors are still created.
						return null;
					}
				}).NonNull().ToList();
			// ToList above has already run every Select body, so used_screens is complete when it
			// is subtracted here.
			var edid_only_screens = all_screens.Except(used_screens).ToList();

			return (info_monitors, edid_only_screens);
		}

		private List<IGeneralMonitor> FindEdidMonitors(List<Screen> edid_only_screens)
		{
			var edid_monitors = edid_only_screens
				.Select(screen =>
				{
					var serial = screen.EdidInfo.Serial;
					// An empty EDID product is replaced by the screen's alternative name, so these
					// screens still get a usable grouping key.
					var product = screen.EdidInfo.Product != "" ? screen.EdidInfo.Product : screen.AlternativeScreenName;
					return (serial, product, screen);
				})
				.GroupBy(x => (x.serial, x.product))
				.ToDictionary(x => (x.Key.serial, x.Key.product), x => x.Select(y => y.screen));
			return edid_monitors.Select(x =>
			{
				var screens = x.Value;
				// The capability lookup here uses only the product. A non-null result marks the
				// monitor as one that could be controlled over USB.
				var is_usb_connectable = monitor_capability_.GetMonitorCapability(x.Key.product) != null;
				return monitor_instance_factory_.CreateGeneralMonitor(x.Key.serial, x.Key.product, is_usb_connectable, screens);
			}).ToList();
		}

		private void SetupMonitors()
		{
			if (app_settings_service_.Settings.General.SkipMonitorInitialization)
			{
				logger_.Info("Skip setup monitors because the skip setting is enabled.");
				return;
			}

			logger_.Info("Setup monitors");

			// 互換モードを許可しない場合、互換モード使用時のエラーを無視
			var allow_use_compatibility_mode = app_settings_service_.Settings.General.AllowUseCompatibilityMode;
			if(!allow_use_compatibility_mode)
			{
				logger_.Info($"Skip enabling compatibility mode because it is not confirmed.");
			}

			// Supported monitors are set up in parallel, and each failure is caught and logged per
			// monitor, so one failing monitor does not stop the others.
			usb_monitors_.Where(m => m.IsSupported)
				.AsParallel().ForAll(monitor =>
				{
					try
					{
						// The argument is true when compatibility mode is not allowed.
						monitor.SetupMonitor(!allow_use_compatibility_mode);
						logger_.Info($"Setup OK: {monitor.IdentifiableName}");
					}
					catch (EmcException e)
					{
						// For this exception type only the failing command is logged, without the
						// exception.
						logger_.Error($"Setup failed: {monitor.IdentifiableName}, {e.Command}");
					}
					catch (Exception e)
					{
						logger_.Error(e, $"Setup failed (Unknown Error): {monitor.IdentifiableName}");
					}
				});
		}

		private void LogMonitors()
		{
			logger_.Info("Monitors:");
			var all_monitors = usb_monitors_.Concat<IGeneralMonitor>(edid_monitors_);
			foreach (var mon in all_monitors)
			{
				var screens = string.Join(", ", mon.AssociatedScreens.Select(s => $"({s.DeviceId.Value}, {s.Bounds}, {s.WorkingArea})"));
				// Writes one line per monitor with its support flag, whether it is a USB monitor,
				// and each screen's device id, bounds and working area.
				logger_.Info($"Monitor: {mon.IdentifiableName}, Supported: {mon.IsSupported}, Usb: {mon is IEvsatorMonitor}, Screens: {screens}");
			}
		}

		private readonly object monitor_locker_ = new();
		private readonly IMonitorDataCollector monitor_data_collector_;
		private readonly IMonitorCapabilityService monitor_capability_;
		private readonly IAppSettingsService app_settings_service_;
		private readonly IMonitorInstanceFactory monitor_instance_factory_;
		private readonly List<IGeneralMonitor> edid_monitors_ = new();
		private readonly List<IEvsatorMonitor> usb_monitors_ = new();

		/// <summary>
		/// Set true only at the end of a rebuild that completed.
		/// </summary>
		private bool monitor_accessible_;

		private static readonly NLog.ILogger logger_ = NLog.LogManager.GetCurrentClassLogger();
	}
}
