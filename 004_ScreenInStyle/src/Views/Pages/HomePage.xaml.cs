/*
 * Runs the home page: a grid of monitors, a panel of notice labels and buttons that open other
 * pages. Each time the page becomes visible it refreshes settings and monitor state, subscribes to
 * software and firmware update state events, plays a slide-in animation unless that was switched
 * off for one showing, and starts a timer that repeats the refresh. Hiding the page unsubscribes
 * and stops the timer. Each refresh rebinds the grid sorted by product plus serial, restores the
 * earlier selection by serial and product, and then recomputes the labels and button states.
 */
using ScreenInStyle.Models;
using ScreenInStyle.Models.Settings;
using ScreenInStyle.Controllers;
using ScreenInStyle.Views.Common;
using ScreenInStyleCommon.FirmwareUpdate.State;
using ScreenInStyleCommon.Resources.Strings;
using ScreenInStyleCommon.SoftwareUpdate.State;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace ScreenInStyle.Views.Pages
{
	/// <summary>
	/// HomePage.xaml の相互作用ロジック
	/// </summary>
	public partial class HomePage : UserControl
	{
		/// <summary>
		/// 10000 ms, so the grid and labels refresh every 10 seconds while the page is visible.
		/// </summary>
		private static readonly TimeSpan UpdateHomeInterval = TimeSpan.FromMilliseconds(10000);

		// メイン画面で選択中の行に該当するモニタ
		private Monitor _selectedMonitor = null;

		/// <summary>
		/// Read once in the constructor; it feeds the XAML binding and forces the color and audio
		/// buttons off in updateButtonState.
		/// </summary>
		private DisabledMenusConfig disabledMenus;

		/// <summary>
		/// 起動後一定時間ごとに簡易情報を更新するタイマー
		/// </summary>
		private DispatcherTimer _updateHomeTimer;

		/// <summary>
		/// InitializeComponent must run first, because everything after it uses named controls and
		/// bindings from the XAML.
		/// </summary>
		public HomePage()
		{
			this.InitializeComponent();
			disabledMenus = App.appController.settingController.disabledMenusConfig;
			// XAML bindings find these anonymous-type properties by name, so renaming one breaks
			// its binding without a compile error; supportedMonitorList() is evaluated once here,
			// not on each refresh.
			DataContext = new
			{
				monitorDevices = App.appController.monitorController.supportedMonitorList(),
				disabledMenus,
				StartUpdateWizardCommand = new DelegateCommand(StartUpdateWizard),
				StartMonitorFirmwareUpdateWizardCommand = new DelegateCommand(StartMonitorFirmwareUpdateWizard),
			};

			// The timer is created stopped and is started only when the page becomes visible;
			// DispatcherTimer ticks on the UI thread, so the handler can touch controls directly.
			_updateHomeTimer = new DispatcherTimer { Interval = UpdateHomeInterval };
			_updateHomeTimer.Tick += (sender, e) =>
			{
				UpdateUserControls();
			};

			_disableAnimationOnce = false;
		}

		// Version情報ページからメインへ戻って来た時だけ、流れるアニメーションをスキップする。
		private bool _disableAnimationOnce;
		/// <summary>
		/// Must be called before the page becomes visible; the flag is used and reset on the next
		/// showing only.
		/// </summary>
		public void DisableAnimationOnce()
		{
			_disableAnimationOnce = true;
		}
		/// <summary>
		/// Shared by the first showing and every timer tick; ends by refreshing labels and buttons
		/// for the row it leaves selected.
		/// </summary>
		private void UpdateUserControls()
		{
			App.appController.logController.logger.Debug("IsVisibleChanged");

			// Runs before the label checks so that powerConfig and multiMonitorSyncConfig reflect
			// what it loads.
			App.appController.settingController.deserialize(false);

			// The same lockObject guards every monitor controller call in the identify flow, so
			// these calls don't overlap.
			lock (App.appController.monitorController.lockObject)
			{
				App.appController.logController.logger.Debug("lock");
				App.appController.monitorController.updateCurrentEcos();
			}
			App.appController.logController.logger.Debug("unlock");

			// Sort key is a plain concatenation, so product "A1" with serial "23" and product
			// "A12" with serial "3" both give "A123" and sort as equal.
			Func<Monitor, string> productAndSerial = monitor => monitor.product + monitor.serial;
			foreach (Monitor monitor in App.appController.monitorController.monitorList())
			{
				// Per-monitor flags are set before binding; updateButtonState later reads
				// isColorAdjustAvailable from the selected row.
				monitor.updateEcosText();
				monitor.isColorAdjustAvailable = App.appController.monitorController.isColorAdjustAvailableCheck(monitor.serial, monitor.product);
				monitor.isLocked = App.appController.monitorController.isMonitorLocked(monitor.serial, monitor.product);
			}
			// OrderBy is deferred, so Count(), ToList() and the grid each call monitorList() and
			// sort again.
			var monitors = App.appController.monitorController.monitorList().OrderBy(productAndSerial);

			// Clearing ItemsSource first makes the grid rebuild its rows; it also fires
			// SelectionChanged with no selected item, which the handler ignores, so
			// _selectedMonitor survives.
			monitorInfoDataGrid.ItemsSource = null;
			monitorInfoDataGrid.ItemsSource = monitors;

			// 自動更新によって、選択状態が書き変わらないように気を付ける。
			if (monitors.Count() > 0)
			{
				// Restores the previous row by serial and product rather than by index, so a
				// reordered list keeps the same monitor selected.
				if (_selectedMonitor != null)
				{
					// IDがはじめから重複していることがあるため、monitor.productも比較する
					var sameSerialMonitors = monitors.ToList().FindIndex(monitor => _selectedMonitor.serial == monitor.serial && _selectedMonitor.product == monitor.product);
					// FindIndex returns -1 when the monitor has gone; in that case the first row
					// is selected instead.
					if (sameSerialMonitors >= 0)
					{
						monitorInfoDataGrid.SelectedIndex = sameSerialMonitors;
					}
					else
					{
						monitorInfoDataGrid.SelectedIndex = 0;
						_selectedMonitor = (Monitor)monitorInfoDataGrid.SelectedItem;
					}
				}
				else
				{
					monitorInfoDataGrid.SelectedIndex = 0;
					_selectedMonitor = (Monitor)monitorInfoDataGrid.SelectedItem;
				}
			}
			else
			{
				// An empty list clears the selection, and a null monitor passes to the labels and
				// buttons.
				monitorInfoDataGrid.SelectedIndex = -1;
				_selectedMonitor = null;
			}

			updateControls(_selectedMonitor);
		}

		/// <summary>
		/// Fires with true on show and false on hide, so the += here and the -= below keep repeated
		/// showings from stacking handlers.
		/// </summary>
		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{

			if ((bool)e.NewValue)
			{
				UpdateUserControls();

				App.appController.softwareUpdateController.StateChanged += OnSoftwareUpdateStateChanged;
				App.appController.firmwareUpdateService.StateChanged += OnMonitorFirmwareUpdateStateChanged;

				if (_disableAnimationOnce == false)
				{
					// 画面表示開始時にフワーッと表示される。
					ThicknessAnimation ta = new ThicknessAnimation(new Thickness(-250, 2, 0, 0), new Thickness(0, 2, 0, 0), new Duration(TimeSpan.FromMilliseconds(500)));
					ta.EasingFunction = new CircleEase { EasingMode = EasingMode.EaseOut };
					navigation.BeginAnimation(MarginProperty, ta);
				}
				else
				{
					// Reset so that only the one showing after DisableAnimationOnce skips the
					// animation.
					_disableAnimationOnce = false;
				}

				// Started after the immediate refresh, so the first tick comes 10 seconds later.
				_updateHomeTimer.Start();
			}
			else
			{
				App.appController.softwareUpdateController.StateChanged -= OnSoftwareUpdateStateChanged;
				App.appController.firmwareUpdateService.StateChanged -= OnMonitorFirmwareUpdateStateChanged;

				_updateHomeTimer.Stop();
			}
		}

		private void multiMonitorSyncButton_Click(object sender, RoutedEventArgs e)
		{
			// Each navigation button only asks the window controller for its page type.
			App.appController.windowController.switchPage(WindowController.WindowType.MultiMonitorSync, false);
		}

		private void myColorSettingButton_Click(object sender, RoutedEventArgs e)
		{
			App.appController.windowController.switchPage(WindowController.WindowType.MyColorSetting, false);
		}

		private void autoColorModeButton_Click(object sender, RoutedEventArgs e)
		{
			App.appController.windowController.switchPage(WindowController.WindowType.AutoColorMode, false);
		}

		private void circadianButton_Click(object sender, RoutedEventArgs e)
		{
			App.appController.windowController.switchPage(WindowController.WindowType.Circadian, false);
		}

		private void slicerSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			App.appController.windowController.switchPage(WindowController.WindowType.Slicer, false);
		}

		private void hotkeyButton_Click(object sender, RoutedEventArgs e)
		{
			// temporaryAction is set to null before switching; no other navigation handler here
			// touches it.
			App.appController.windowController.temporaryAction = null;
			App.appController.windowController.switchPage(WindowController.WindowType.Hotkey, false);
		}

		private void powerButton_Click(object sender, RoutedEventArgs e)
		{
			App.appController.windowController.switchPage(WindowController.WindowType.Power, false);
		}

		private void serverSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			App.appController.windowController.switchPage(WindowController.WindowType.ServerSettings, false);
		}

		private void windowsGuideButton_Click(object sender, RoutedEventArgs e)
		{
			App.appController.windowController.switchPage(WindowController.WindowType.WindowsGuide, false);
		}

		private void versionButton_Click(object sender, RoutedEventArgs e)
		{
			App.appController.windowController.switchPage(WindowController.WindowType.Version, false);
		}

		private void mousePointerUtilityButton_Click(object sender, RoutedEventArgs e)
		{
			App.appController.windowController.switchPage(WindowController.WindowType.MousePointerUtility, false);
		}

		private void updateControls(Monitor selectedMonitor)
		{
			updateInfoPanels(selectedMonitor);
			updateButtonState();
		}

		/// <summary>
		/// Each label is collapsed first and shown only when its condition holds, so nothing
		/// carries over from the previous refresh.
		/// </summary>
		private void updateInfoPanels(Monitor selectedMonitor)
		{
			var monitors = App.appController.monitorController.monitorList();
			uint count = 0;

			ecoViewSenseEnableMonitorNotFoundLabel.Visibility = Visibility.Collapsed;
			collidingEcoViewSenseLabel.Visibility = Visibility.Collapsed;

			// Checked only when sync is on and at least one monitor supports the feature: 0
			// monitors with it on shows "not found", 2 or more shows "colliding", exactly 1 shows
			// neither.
			if (App.appController.settingController.powerConfig.ecoViewSenseSync)
			{
				count = (uint)App.appController.monitorController.monitorSupportedEcoViewSenseList().Count;
				if (count >= 1)
				{
					count = App.appController.monitorController.ecoViewSenseOnMonitorCount();
					if (count == 0) ecoViewSenseEnableMonitorNotFoundLabel.Visibility = Visibility.Visible;
					if (count >= 2) collidingEcoViewSenseLabel.Visibility = Visibility.Visible;
				}
			}

			autoEcoViewEnableMonitorNotFoundLabel.Visibility = Visibility.Collapsed;
			collidingAutoEcoViewLabel.Visibility = Visibility.Collapsed;

			// Same rule for auto EcoView; with 3 supporting monitors and 2 switched on, only the
			// colliding label appears.
			if (App.appController.settingController.multiMonitorSyncConfig.autoEcoViewSync)
			{
				count = (uint)App.appController.monitorController.monitorSupportedAutoEcoViewList().Count;
				if (count >= 1)
				{
					count = App.appController.monitorController.autoEcoViewOnMonitorCount();
					if (count == 0) autoEcoViewEnableMonitorNotFoundLabel.Visibility = Visibility.Visible;
					if (count >= 2) collidingAutoEcoViewLabel.Visibility = Visibility.Visible;
				}
			}

			usbNotConnectedLabel.Visibility = Visibility.Collapsed;
			count = 0;
			foreach (Monitor monitor in monitors)
			{
				// Counts monitors the app supports but that lack a USB link; one is enough to show
				// the label.
				if (monitor.supported && !monitor.usb)
				{
					count++;
				}
			}
			if (count >= 1) usbNotConnectedLabel.Visibility = Visibility.Visible;

			appNotSupportedLabel.Visibility = Visibility.Collapsed;
			count = 0;
			foreach (Monitor monitor in monitors)
			{
				if (!monitor.supported)
				{
					count++;
				}
			}
			if (count >= 1) appNotSupportedLabel.Visibility = Visibility.Visible;

			// "?. == true" turns a null selection into false, so no monitor means no locked
			// notice.
			selectLockedMonitorLabel.Visibility = selectedMonitor?.isLocked == true ? Visibility.Visible : Visibility.Collapsed;

			softwareUpdateNotificationLabel.Visibility = (App.appController.softwareUpdateController.CurrentState is NewUpdateAvailable)
				? Visibility.Visible : Visibility.Collapsed;

			monitorFirmwareUpdateNotificationLabel.Visibility = (App.appController.firmwareUpdateService.CurrentState is UpdateAvailable)
				? Visibility.Visible : Visibility.Collapsed;

			// The notes border is shown when at least one label is visible and hidden when all are
			// collapsed.
			if (ecoViewSenseEnableMonitorNotFoundLabel.Visibility == Visibility.Collapsed &&
			collidingEcoViewSenseLabel.Visibility == Visibility.Collapsed &&
			autoEcoViewEnableMonitorNotFoundLabel.Visibility == Visibility.Collapsed &&
			collidingAutoEcoViewLabel.Visibility == Visibility.Collapsed &&
			usbNotConnectedLabel.Visibility == Visibility.Collapsed &&
			appNotSupportedLabel.Visibility == Visibility.Collapsed &&
			selectLockedMonitorLabel.Visibility == Visibility.Collapsed &&
			softwareUpdateNotificationLabel.Visibility == Visibility.Collapsed &&
			monitorFirmwareUpdateNotificationLabel.Visibility == Visibility.Collapsed)
			{
				notesBorder.Visibility = Visibility.Collapsed;
			}
			else notesBorder.Visibility = Visibility.Visible;

		}

		/// <summary>
		/// Reads the grid's current item instead of _selectedMonitor, because the selection handler
		/// calls this before updating that field.
		/// </summary>
		private void updateButtonState()
		{
			Monitor selectedMonitor = (Monitor)monitorInfoDataGrid.SelectedItem;

			// If nothing is selected, "?? false" yields false and && skips isColorAdjustAvailable,
			// so there is no null dereference.
			bool enable = (selectedMonitor?.supported ?? false) && selectedMonitor.isColorAdjustAvailable;

			identifyButton.IsEnabled = enable;

			// A disabled menu overrides the selection and gets a tooltip meant for its disabled
			// state; the identify button ignores disabledMenus.
			if (disabledMenus.ColorAdjustment == true)
			{
				colorAdjustButton.SetValue(ToolTipProperties.ToolTipForDisabledProperty, ScreenInStyleCommon.Resources.Strings.AppStrings.disabledMenuTip);
				colorAdjustButton.IsEnabled = false;
			}
			else
			{
				colorAdjustButton.IsEnabled = enable;
			}
			if (disabledMenus.VolumeAndEco == true)
			{
				audioEcoButton.SetValue(ToolTipProperties.ToolTipForDisabledProperty, ScreenInStyleCommon.Resources.Strings.AppStrings.disabledMenuTip);
				audioEcoButton.IsEnabled = false;
			}
			else
			{
				audioEcoButton.IsEnabled = enable;
			}
		}

		private void monitorInfoDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			updateButtonState();

			Monitor monitor = (Monitor)monitorInfoDataGrid.SelectedItem;
			updateInfoPanels(monitor);

			// Null selections occur while the grid rebinds; skipping them keeps the last real
			// choice for the next refresh.
			if (monitor != null)
			{
				_selectedMonitor = monitor;
			}
		}

		private void identifyButton_Click(object sender, RoutedEventArgs e)
		{
			Monitor selectedMonitor = (Monitor)monitorInfoDataGrid.SelectedItem;
			string selectedMonitorKey = selectedMonitor?.key ?? "";

			// Runs only when the selected row has a non-empty key.
			if (selectedMonitorKey != null && selectedMonitorKey != string.Empty)
			{
				// モニタ間の判別が容易なように、各モニタを非表示にし、選択したモニタだけ表示する。
				foreach (Monitor monitor in App.appController.monitorController.supportedMonitorList())
				{
					lock (App.appController.monitorController.lockObject)
					{
						// Hides the OSD on each supported monitor, including the selected one,
						// before showing information on that one.
						App.appController.monitorController.hideOsd(monitor.serial, monitor.product);
					}

					if (monitor.key == selectedMonitorKey)
					{
						// The callback captures the variable, not its value, so it reads the state
						// returned by showSpecialInformation below once that call has returned.
						UInt32 keyLockState = 0;
						Action hideCompletedCallback = () =>
						{
							lock (App.appController.monitorController.lockObject)
							{
								App.appController.monitorController.hideSpecialInformation(monitor.serial, monitor.product, keyLockState);
							}
							updateButtonState();
						};

						// Stays disabled until the hide callback calls updateButtonState, which
						// blocks a second identify while one is shown.
						identifyButton.IsEnabled = false;
						lock (App.appController.monitorController.lockObject)
						{
							keyLockState = App.appController.monitorController.showSpecialInformation(monitor.serial, monitor.product, hideCompletedCallback);
						}
					}
				}
			}
		}

		private void colorAdjustButton_Click(object sender, RoutedEventArgs e)
		{
			_selectedMonitor = (Monitor)monitorInfoDataGrid.SelectedItem;
			// The target page receives the monitor before the switch, so it opens already bound to
			// the selected row.
			App.appController.windowController.mainWindow.colorAdjustPage.SelectedMonitor = (Monitor)monitorInfoDataGrid.SelectedItem;
			App.appController.windowController.switchPage(WindowController.WindowType.ColorAdjust, false);
		}

		private void audioEcoButton_Click(object sender, RoutedEventArgs e)
		{
			_selectedMonitor = (Monitor)monitorInfoDataGrid.SelectedItem;
			App.appController.windowController.mainWindow.volumeAndEcoPage.SelectedMonitor = (Monitor)monitorInfoDataGrid.SelectedItem;
			App.appController.windowController.switchPage(WindowController.WindowType.VolumeAndEco, false);
		}

		/// <summary>
		/// Targets of the commands exposed through DataContext.
		/// </summary>
		private void StartUpdateWizard() => App.appController.softwareUpdateController.StartUpdateWizard();

		private void StartMonitorFirmwareUpdateWizard() => App.appController.monitorFirmwareUpdateWizardManager.Start();

		private void OnSoftwareUpdateStateChanged(object sender, SoftwareUpdateState state)
		{
			// BeginInvoke queues the label refresh on the page's dispatcher, so it runs on the UI
			// thread whatever thread raised the event.
			this.Dispatcher.BeginInvoke((Action)(() =>
			{
				updateInfoPanels(_selectedMonitor);
			}));
		}

		private void OnMonitorFirmwareUpdateStateChanged(object sender, FirmwareUpdateState state)
		{
			this.Dispatcher.BeginInvoke((Action)(() =>
			{
				updateInfoPanels(_selectedMonitor);
			}));
		}
	}
}
