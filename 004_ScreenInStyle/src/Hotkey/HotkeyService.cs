/*
 * Turns hotkey presses from a registry into monitor actions. Start initializes once under a lock:
 * it subscribes to HotkeyPressed, initializes the registry, and registers the configured hotkeys
 * plus the Fn brightness and volume keys that the settings enable. It then re-registers everything
 * whenever the hotkey settings change. Normal hotkeys run their per-monitor actions on every
 * monitor in parallel, inside a task scheduled by the monitor service. Special keys resolve one
 * monitor, intercept the event and run a single brightness or volume action, with a flag letting
 * only one run at a time. Afterwards ThrottledMonitorStateSaver queues the monitor and save type
 * and writes them later from a timer callback.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenlaLio;
using ScreenInStyle.AppSettings;
using ScreenInStyle.Common;
using ScreenInStyle.Hotkey.Setting;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.SystemUtils;
using ScreenInStyle.UI.Contents.HotkeyOsd;
using ScreenInStyleCommon.SystemUtils;
using Screen = ScreenInStyle.MonitorManagement.Screen;

namespace ScreenInStyle.Hotkey;

/// <summary>
/// ホットキー関連機能を処理するクラス
/// </summary>
internal class HotkeyService : IScreenInStyleFunctionService
{
	private static readonly NLog.Logger logger_ = NLog.LogManager.GetCurrentClassLogger();

	private readonly IMonitorService monitor_service_;
	private readonly IHotkeyRegistry hotkey_registry_;
	private readonly ISuppressChecker suppress_checker_;
	private readonly IAppSettingsService setting_service_;
	private readonly ISystemAudio system_audio_;
	private readonly IMouse mouse_;
	private readonly ThrottledMonitorStateSaver monitor_state_saver_;
	private readonly IOsdManager osd_manager_;	
	/// <summary>
	/// Shared by every volume action this service creates, so volume state carries over from one Fn
	/// press to the next.
	/// </summary>
	private readonly VolumeState volume_state_ = new VolumeState();
	private readonly CompositeDisposable disposables_ = new CompositeDisposable();

	private readonly object initialize_locker = new();
	private bool initialized_;
	private IDisposable? setting_changed_observable_;
	private HotkeyOptions hotkey_options_ = HotkeyOptions.Default;
	/// <summary>
	/// 0 when idle, 1 while a special action is scheduled or running; changed only through
	/// Interlocked so concurrent presses see a consistent value.
	/// </summary>
	private int special_hotkey_in_progress_;

	public HotkeyService(IMonitorService monitor_service, IHotkeyRegistry hotkey_registry, ISuppressChecker suppress_checker, IAppSettingsService setting_service, ISystemAudio system_audio, IMouse mouse, IOsdManager osd_manager, ITimeoutTimer special_hotkey_save_timer)
	{
		monitor_service_ = monitor_service;
		hotkey_registry_ = hotkey_registry;
		suppress_checker_ = suppress_checker;
		setting_service_ = setting_service;
		system_audio_ = system_audio;
		mouse_ = mouse;
		osd_manager_ = osd_manager;
		// The timer passed to the constructor is used only by this saver, to delay monitor state
		// writes.
		monitor_state_saver_ = new ThrottledMonitorStateSaver(monitor_service_, special_hotkey_save_timer);
	}

	public void Start()
	{
		try
		{
			Initialize();
		}
		catch (Exception e)
		{
			logger_.Error(e, "Failed to start service.");
		}

		// The subscription is made even if Initialize threw, so a later settings change still
		// re-registers hotkeys.
		setting_changed_observable_ = setting_service_.Settings.Hotkey.SettingChangedAsObservable()
			.Subscribe(_ => OnHotkeySettingChanged());
	}

	public void Stop()
	{
		// Disposed before Uninitialize so a settings change during teardown no longer re-registers
		// hotkeys.
		setting_changed_observable_?.Dispose();

		try
		{
			Uninitialize();
		}
		catch (Exception e)
		{
			logger_.Error(e, "Failed to stop service.");
		}
	}

	public void RegisterAllHotkeys()
	{
		// With the master switch off, neither the configured hotkeys nor the Fn keys are
		// registered.
		if (!setting_service_.Settings.Hotkey.Enabled)
		{
			return;
		}

		foreach (HotkeySetting setting in setting_service_.Settings.Hotkey.Hotkeys)
		{
			// Each hotkey registers in its own try, so one failure is logged and the rest still
			// register.
			try
			{
				hotkey_registry_.RegisterHotkey(setting.Hotkey);
			}
			catch (Exception e)
			{
				logger_.Error(e, "Failed to register hotkey.");
			}
		}

		// FnキーのHotkeyも登録する
		try
		{
			// All Fn registrations share one try, so a failure skips the remaining Fn keys.
			if (setting_service_.Settings.Hotkey.SpecialHotkeys.BrightnessAdjustmentEnabled)
			{
				hotkey_registry_.RegisterHotkey(new Hotkey(Keys.SpecialBrightnessUp, Modifiers.None));
				hotkey_registry_.RegisterHotkey(new Hotkey(Keys.SpecialBrightnessDown, Modifiers.None));
				// The Alt+Shift variants are what ProcessSpecialHotkeyAction maps to the small
				// brightness steps; volume keys have no modifier variants.
				hotkey_registry_.RegisterHotkey(new Hotkey(Keys.SpecialBrightnessUp, Modifiers.Alt | Modifiers.Shift));
				hotkey_registry_.RegisterHotkey(new Hotkey(Keys.SpecialBrightnessDown, Modifiers.Alt | Modifiers.Shift));
			}

			if (setting_service_.Settings.Hotkey.SpecialHotkeys.VolumeAdjustmentEnabled)
			{
				hotkey_registry_.RegisterHotkey(new Hotkey(Keys.SpecialVolumeUp, Modifiers.None));
				hotkey_registry_.RegisterHotkey(new Hotkey(Keys.SpecialVolumeDown, Modifiers.None));
				hotkey_registry_.RegisterHotkey(new Hotkey(Keys.SpecialVolumeMute, Modifiers.None));
			}
		}
		catch (Exception e)
		{
			logger_.Error(e, "Failed to register fn hotkey.");
		}
	}

	public void UnregisterAllHotkeys()
	{
		try
		{
			hotkey_registry_.UnregisterAll();
		}
		catch (Exception e)
		{
			logger_.Error(e, "Failed to unregister hotkey.");
		}
	}

	private void Initialize()
	{
		lock (initialize_locker)
		{
			if (initialized_)
			{
				return;
			}

			// The press handler is attached before the registry starts and keys are registered, so
			// presses that come right after registration still reach OnHotkeyPressed. It is kept
			// in disposables_ so Uninitialize can detach it.
			Observable
				.FromEventPattern<HotkeyEventData>(h => hotkey_registry_.HotkeyPressed += h,
					h => hotkey_registry_.HotkeyPressed -= h)
				.Subscribe(e => OnHotkeyPressed(e.EventArgs))
				.AddTo(disposables_);

			hotkey_registry_.Initialize();
			RegisterAllHotkeys();

			// Set only after every step succeeded; a second Initialize while this is true returns
			// at once.
			initialized_ = true;
		}
	}

	private void Uninitialize()
	{
		lock (initialize_locker)
		{
			if (!initialized_)
			{
				return;
			}

			// Detaches the press handler before unregistering, so no action starts during
			// teardown.
			disposables_.Clear();
			UnregisterAllHotkeys();
			hotkey_registry_.Terminate();

			initialized_ = false;
		}
	}

	private void OnHotkeySettingChanged()
	{
		// Runs outside initialize_locker and without checking initialized_; it rebuilds
		// registrations from the current settings.
		UnregisterAllHotkeys();
		RegisterAllHotkeys();
	}

	private void OnHotkeyPressed(HotkeyEventData hotkey_evt)
	{
		// Special keys are those with a numeric value of 2000 or more, as defined by IsSpecialKey.
		if (hotkey_evt.RegisteredHotkey.Hotkey.Key.IsSpecialKey())
		{
			// Fnキーのホットキーが押された場合
			logger_.Info("Hotkey detected: {}, modifiers: {}",
				hotkey_evt.RegisteredHotkey.Hotkey.Key,
				hotkey_evt.RegisteredHotkey.Hotkey.Modifiers);
			RunSpecialHotkeyAction(hotkey_evt);
		}
		else
		{
			// 通常のホットキーが押された場合
			logger_.Info("Hotkey detected: {}, Payload: {}",
				hotkey_evt.RegisteredHotkey,
				hotkey_evt.RegisteredHotkey.NativeData);
			RunNormalHotkeyAction(hotkey_evt);
		}
	}

	private void RunNormalHotkeyAction(HotkeyEventData hotkey_evt)
	{
		// Collects every setting bound to the same hotkey, one per target monitor.
		var settings = setting_service_.Settings.Hotkey.Hotkeys.FindAll(x => x.Hotkey == hotkey_evt.RegisteredHotkey.Hotkey);
		if (settings == null || settings.Count == 0)
		{
			logger_.Error("Detected hotkey is not found in settings.");
			return;
		}

		// Keyed by target monitor; if two settings have targets that IMonitor's equality treats as
		// the same, ToDictionary throws before any task is scheduled.
		Dictionary<IMonitor, IHotkeyAction> actions_for_each_monitor = settings.ToDictionary(x => x.Target, x => x.Action);

		monitor_service_.ScheduleTask(monitors =>
		{
			// Suppression is checked when the scheduled task runs, not when the key was pressed.
			if (suppress_checker_.Suppressed)
			{
				logger_.Info("Canceled hotkey action (suppressed)");
				return;
			}

			try
			{
				RunActions(monitors, actions_for_each_monitor);
			}
			catch (Exception e)
			{
				logger_.Error(e, "An error happned in hotkey action.");
			}
		});

		return;
	}

	private void RunActions(IEnumerable<IEvsatorMonitor> monitors, Dictionary<IMonitor, IHotkeyAction> actions_for_each_monitor)
	{
		// Each monitor is handled concurrently. A monitor takes the first entry, in enumeration
		// order, whose DisplayProduct matches and whose Serial is "any" in any letter case or
		// equal to the monitor's serial. For example, a target with Serial "ANY" matches every
		// monitor of that product. With no match, Value is null and nothing runs. Only
		// EmcException is handled per monitor; other exceptions leave ForAll and reach the catch
		// in RunNormalHotkeyAction.
		monitors.AsParallel().ForAll(monitor =>
		{
			try
			{
				actions_for_each_monitor.FirstOrDefault(x => x.Key.DisplayProduct == monitor.DisplayProduct && (x.Key.Serial.ToLower() == "any" || x.Key.Serial == monitor.Serial)).Value?.RunAction(monitor, hotkey_options_);
			}
			catch (EmcException e)
			{
				logger_.Error("Hotkey action failed: {}, Monitor: {} ({}), Command: {}", e.Detail, monitor.Product, monitor.Serial, e.Message);
			}
		});
	}

	/// <summary>
	/// 特殊ホットキーアクションを実行
	/// </summary>
	private void RunSpecialHotkeyAction(HotkeyEventData hotkey_evt)
	{
		// Volume keys act on the monitor currently used for audio output, brightness keys on the
		// monitor under the mouse cursor.
		IMonitor? hotkey_related_monitor = hotkey_evt.RegisteredHotkey.Hotkey.Key switch
		{
			Keys.SpecialVolumeDown or Keys.SpecialVolumeUp or Keys.SpecialVolumeMute => system_audio_.GetCurrentAudioOutputMonitor(),
			Keys.SpecialBrightnessDown or Keys.SpecialBrightnessUp => GetCurrentPointingDevicesMonitor(),
			_ => null
		};
		// If the resolved monitor is not a supported, controllable one, the method returns before
		// intercepting, so the key press is left as it is.
		if (monitor_service_.SupportedControllableMonitors.FirstOrDefault(x =>
			    x.IsSameMonitor(hotkey_related_monitor)) == null)
		{
			return;
		}

		// OS標準の挙動を抑制
		hotkey_evt.InterceptEvent();

		// 明るさ調整・音量調整機能を使用中の場合は処理しない
		if (Interlocked.CompareExchange(ref special_hotkey_in_progress_, 1, 0) == 1)
		{
			return;
		}

		monitor_service_.ScheduleTask(monitors =>
		{
			try
			{
				ProcessSpecialHotkeyAction(monitors, hotkey_evt, hotkey_related_monitor);
			}
			finally
			{
				// Cleared in finally so an exception in processing cannot leave the flag stuck at
				// 1 and block every later special key.
				Interlocked.Exchange(ref special_hotkey_in_progress_, 0);
			}
		});

		return;

		// Returns the first supported monitor that has a screen whose bounds contain the cursor,
		// or null when the cursor is on no such screen.
		IMonitor? GetCurrentPointingDevicesMonitor()
		{
			System.Drawing.Point cursor_position = mouse_.Position;
			return monitor_service_.SupportedControllableMonitors.FirstOrDefault(x => x.AssociatedScreens.Any(s => s.Bounds.Contains(cursor_position)));
		}
	}

	/// <summary>
	/// モニタリストから指定モニタを検索して特殊ホットキーアクションを実行
	/// </summary>
	private void ProcessSpecialHotkeyAction(IEnumerable<IEvsatorMonitor> monitors, HotkeyEventData hotkey_evt, IMonitor? hotkey_related_monitor)
	{
		// Looks the monitor up again in the list the scheduled task receives, because the action
		// needs an IEvsatorMonitor.
		IEvsatorMonitor? monitor = monitors.FirstOrDefault(x => x.IsSameMonitor(hotkey_related_monitor));
		if (monitor == null)
		{
			return;
		}

		try
		{
			// True only when both Shift and Alt are held; Shift alone or Alt alone gives the
			// normal brightness step.
			bool shiftAlt = (hotkey_evt.RegisteredHotkey.Hotkey.Modifiers & Modifiers.Shift) != 0 && (hotkey_evt.RegisteredHotkey.Hotkey.Modifiers & Modifiers.Alt) != 0;
			IHotkeyAction? action = hotkey_evt.RegisteredHotkey.Hotkey.Key switch
			{
				Keys.SpecialVolumeDown => new HotkeyActionVolumeControl(VolumeControlType.Down, osd_manager_, volume_state_),
				Keys.SpecialVolumeUp => new HotkeyActionVolumeControl(VolumeControlType.Up, osd_manager_, volume_state_),
				Keys.SpecialVolumeMute => new HotkeyActionVolumeControl(VolumeControlType.Mute, osd_manager_, volume_state_),
				Keys.SpecialBrightnessDown => shiftAlt ? new HotkeyActionBrightnessControl(BrightnessControlType.DecreaseSmall, osd_manager_) : new HotkeyActionBrightnessControl(BrightnessControlType.Decrease, osd_manager_),
				Keys.SpecialBrightnessUp => shiftAlt ? new HotkeyActionBrightnessControl(BrightnessControlType.IncreaseSmall, osd_manager_) : new HotkeyActionBrightnessControl(BrightnessControlType.Increase, osd_manager_),
				_ => null
			};
			action?.RunAction(monitor, hotkey_options_);

			// Volume actions save VolumeSetting; any other action saves MonitorSetting.
			ZenlaLio.Emc.SaveParameter saveParameter = action is HotkeyActionVolumeControl ? ZenlaLio.Emc.SaveParameter.VolumeSetting : ZenlaLio.Emc.SaveParameter.MonitorSetting;
			// Saving is deferred and batched through the throttled saver instead of writing after
			// each press.
			monitor_state_saver_.RequestSave(monitor, saveParameter);
		}
		catch (EmcException e)
		{
			logger_.Error("Fn hotkey action failed: {}, Monitor: {} ({}), Command: {}", e.Detail, monitor.Product, monitor.Serial, e.Message);
		}
		catch (Exception e)
		{
			logger_.Error("Failed Fn hotkey action: {}, Monitor: {} ({})", e.Message, monitor.Product, monitor.Serial);
		}
	}
}

/// <summary>
/// 特殊ホットキーアクション(モニタ状態の保存)を間引くクラス
/// </summary>
internal class ThrottledMonitorStateSaver
{
	private static readonly NLog.Logger logger_ = NLog.LogManager.GetCurrentClassLogger();

	private readonly IMonitorService monitor_service_;
	private readonly ITimeoutTimer timer_;
	/// <summary>
	/// Pending saves, at most one entry for each pair of monitor and save type.
	/// </summary>
	private readonly List<(IMonitor, ZenlaLio.Emc.SaveParameter)> save_monitors_ = [];

	public ThrottledMonitorStateSaver(IMonitorService monitor_service, ITimeoutTimer timer)
	{
		monitor_service_ = monitor_service;
		timer_ = timer;
	}

	public void RequestSave(IMonitor monitor, ZenlaLio.Emc.SaveParameter saveParameter)
	{
		// For example, five volume presses on monitor A queue (A, VolumeSetting) once; a later
		// brightness press on A adds (A, MonitorSetting) as a second entry.
		if (!save_monitors_.Any(x => x.Item1.IsSameMonitor(monitor) && x.Item2 == saveParameter))
		{
			save_monitors_.Add((monitor, saveParameter));
		}

		// Save is the callback for a 30-second timeout; pairs queued before it fires are written
		// together.
		timer_.SetTimeout(TimeSpan.FromSeconds(30), Save);
	}

	private void Save()
	{
		// The list is read inside the scheduled task, where the current monitors are available.
		monitor_service_.ScheduleTask(monitors =>
		{
			try
			{
				foreach ((IMonitor monitor, ZenlaLio.Emc.SaveParameter saveParameter) in save_monitors_)
				{
					try
					{
						// A queued monitor that is no longer in the list is skipped without an
						// error.
						if (monitors.FirstOrDefault(x => x.IsSameMonitor(monitor)) is not {} target_monitor)
						{
							continue;
						}

						target_monitor.Save(saveParameter);
						logger_.Info("Saved monitor state: {} ({}), {}", monitor.Product, monitor.Serial, saveParameter);
					}
					catch (EmcException e)
					{
						logger_.Error("Failed to save monitor state: {}, Monitor: {} ({}), Command: {}", e.Detail, monitor.Product, monitor.Serial, e.Message);
					}
				}
			}
			catch (Exception e)
			{
				logger_.Error(e, "Failed to save monitor state.");
			}
			finally
			{
				// Cleared even after failures, so a failed save is not retried unless a new
				// request queues it again.
				save_monitors_.Clear();
			}
		});
	}
}
