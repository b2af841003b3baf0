/*
 * Runs a WPF settings page where the user assigns a color mode to running applications and picks a
 * default color mode. The page edits a temporary copy of the auto color mode config, and OK copies
 * that copy into the live config and serializes it. When the page becomes visible it snapshots
 * each monitor's color mode, rebuilds both combo box lists, reloads settings and enumerates
 * started apps. Picking a mode in either combo box applies it to the monitors at once as a
 * preview, except while _initial is set. Add and remove edit registeredApps in the temporary
 * config, ask the controller to recompute its app collections, then rebind both grids and
 * recompute which controls are enabled.
 */
using ScreenInStyle.Controllers;
using ScreenInStyle.Libs.Libemc;
using ScreenInStyle.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static ScreenInStyle.Libs.Libemc.NativeMethods;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// AutoColorModePage.xaml の相互作用ロジック
    /// </summary>
    public partial class AutoColorModePage : UserControl
    {
        /// <summary>自動色調設定編集用</summary>
        private bool _initial = true;

        /// <summary>
        /// Monitor color modes captured by backupMonitorsColorMode, keyed as getMonitorsColorMode
        /// returns them; restoreMonitorsColorMode writes them back, and both restore and OK empty
        /// this map afterwards.
        /// </summary>
        private Dictionary<string, uint> _colorModesBk = new Dictionary<string, uint>();

        public AutoColorModePage()
        {
            InitializeComponent();

            // The anonymous data context holds the object references current at this moment, so it
            // is built again whenever autoColorModeConfigTemp is replaced.
            setDataContext();
        }

        public void backupMonitorsColorMode()
        {
            // Taken under monitorController.lockObject, the same lock the combo box previews hold,
            // so the snapshot is not read while a preview change holds the lock.
            lock (App.appController.monitorController.lockObject)
                _colorModesBk = App.appController.monitorController.getMonitorsColorMode();
            foreach (KeyValuePair<string, uint> entry in _colorModesBk)
            {
                App.appController.logController.logger.Debug("backupMonitorsColorMode: " + entry.Key + ", " + entry.Value.ToString());
            }
        }

        public void restoreMonitorsColorMode()
        {
            foreach (KeyValuePair<string, uint> entry in _colorModesBk)
            {
                App.appController.logController.logger.Debug("restoreMonitorsColorMode: " + entry.Key + ", " + entry.Value.ToString());
            }
            // Applies the snapshot under the shared monitor lock; the map is then emptied, so a
            // second call passes an empty dictionary.
            lock (App.appController.monitorController.lockObject)
                App.appController.monitorController.setMonitorsColorMode(_colorModesBk);
            _colorModesBk.Clear();
        }

        public void setDataContext()
        {
            // Bindings read from this anonymous object, which keeps references rather than
            // re-reading the controllers, so after autoColorModeConfigTemp gets a new copy this
            // method must run again or the view keeps showing the old copy.
            this.DataContext = new
            {
                AutoColorModeConfig = App.appController.settingController.autoColorModeConfigTemp,
                UnregisteredApps = App.appController.autoColorModeController.unregisteredStartedApps,
                ColorModeList = App.appController.capabilityController.allColorModes,
                RegisteredApps = App.appController.autoColorModeController.registeredApps,
            };
        }

        /// <summary>
        /// Windows.Controls.UserControl.IsVisibleChanged イベントのイベント ハンドラー
        /// </summary>
        /// <param name="sender">イベント ソース</param>
        /// <param name="e">イベント データ</param>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A mode from the fixed list below stays selectable only if some monitor reports it,
            // the saved (live, not temporary) config assigns it to an app, or it is the saved
            // default mode.
            bool shouldShowColorMode(EmCtrlFineContrast colorMode)
            {
                return App.appController.monitorController.monitors.Any(x => x.Value.colorModes.Any(m => m.id == (uint)colorMode))
                    || App.appController.settingController.autoColorModeConfig.registeredApps.Any(x => x.Value == (uint)colorMode)
                    || App.appController.settingController.autoColorModeConfig.defaultColorMode == (uint)colorMode;
            }

            // Only becoming visible does work here; hiding the page does nothing in this handler.
            if ((bool)e.NewValue)
            {
                App.appController.logController.logger.Debug("IsVisibleChanged");

                // The snapshot is taken before any preview can change the monitors.
                backupMonitorsColorMode();

                // While _initial is true the combo box handlers skip the preview, so the
                // ItemsSource and SelectedIndex changes below do not switch the monitors.
                _initial = true;

                // [設定-詳細設定-自動色調-色調選択]を初期化
                Dictionary<uint, string> colorModeList = new Dictionary<uint, string>(App.appController.capabilityController.allColorModes);
                // Works on a copy, so the removals never alter capabilityController.allColorModes;
                // key 8 is dropped only when at least one supported monitor exists and
                // isSupportedDICOM is false, and stays when no supported monitor is found.
                if (App.appController.monitorController.supportedMonitorList().Count > 0 && !App.appController.monitorController.isSupportedDICOM())
                {
                    colorModeList.Remove(8u);
                }
                foreach (EmCtrlFineContrast colorMode in new EmCtrlFineContrast[]
                {
                    EmCtrlFineContrast.EMC_FC_ECO,
                    EmCtrlFineContrast.EMC_FC_REC709,
                    EmCtrlFineContrast.EMC_FC_DCI,
                    EmCtrlFineContrast.EMC_FC_MOVIE,
                    EmCtrlFineContrast.EMC_FC_DISPLAY_P3,
                })
                {
                    // Each of these five modes is removed unless shouldShowColorMode finds a
                    // reason to keep it.
                    if (!shouldShowColorMode(colorMode)) { colorModeList.Remove((uint)colorMode); }
                }
                this.colorModeComboBox.ItemsSource = null;
                this.colorModeComboBox.ItemsSource = colorModeList;

                // [設定-詳細設定-自動色調-既定の色調切り替え-色調]を初期化
                this.defaultColorModeComboBox.ItemsSource = null;
                // Both combo boxes share this one filtered dictionary instance.
                this.defaultColorModeComboBox.ItemsSource = colorModeList;

                // 設定を復元
                App.appController.settingController.deserialize();
                // Settings are reloaded from storage first, and the temporary config becomes a
                // fresh copy of the live one, so edits on this page touch only the copy until OK.
                App.appController.settingController.autoColorModeConfigTemp = App.appController.settingController.autoColorModeConfig.getCopy();
                // Needed because the previous line replaced autoColorModeConfigTemp with a new
                // object.
                setDataContext();

                colorModeComboBox.SelectedIndex = 0; // [設定-詳細設定-自動色調-色調選択]のE9452

                // If nothing is selected once the lists and data context are rebuilt, the first
                // item is taken; this still runs under _initial, so it causes no preview.
                if (defaultColorModeComboBox.SelectedIndex == -1)
                {
                    defaultColorModeComboBox.SelectedIndex = 0;
                }

                // From here on, combo box selections apply modes to the monitors.
                _initial = false;

                // Started apps are enumerated afresh and the unstarted list starts empty each time
                // the page is shown, before refleshApps derives the grid contents.
                App.appController.autoColorModeController.unstartedApps.Clear();

                App.appController.autoColorModeController.clearStartedApps();
                App.appController.autoColorModeController.enumStartedApps();
                refleshApps();
            }
        }

        /// <summary>
        /// Recomputes the controller's unregistered, registered and unstarted collections from the
        /// keys and values of the temporary registeredApps, then rebinds the grids and the control
        /// states.
        /// </summary>
        public void refleshApps()
        {
            App.appController.autoColorModeController.updateUnregisteredStartedApps(App.appController.settingController.autoColorModeConfigTemp.registeredApps.Keys.ToList());
            App.appController.autoColorModeController.updateRegisteredApps(App.appController.settingController.autoColorModeConfigTemp.registeredApps);

            App.appController.autoColorModeController.updateUnstartedApps();

            updateGridViews();
            updateControls();
        }

        private void autoColorModeEnabledCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            updateControls();
        }

        private void autoColorModeEnabledCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            updateControls();
        }

        private void unregisteredAppsDataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing one grid clears the other's selection, so at most one grid has a selected
            // row and updateControls enables at most one of add and remove.
            registeredAppsDataGrid.SelectedIndex = -1;
        }

        private void unregisteredAppsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
        }

        private void colorModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is null while ItemsSource is being reset, so the null check skips
            // those transient changes.
            if (!_initial && colorModeComboBox.SelectedValue != null)
            {
                uint colorMode = (uint)colorModeComboBox.SelectedValue;
                // The mode is applied under the lock shared with the backup and restore of monitor
                // modes.
                lock (App.appController.monitorController.lockObject)
                {
                    App.appController.logController.logger.Debug("lock");
                    App.appController.monitorController.changeMonitorsColorMode(colorMode);
                }
                App.appController.logController.logger.Debug("unlock");
            }
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected running app the button does nothing.
            if (unregisteredAppsDataGrid.SelectedIndex >= 0)
            {
                // [設定画面-詳細設定-自動色調-起動中のアプリケーション]を取得
                KeyValuePair<string, StartedApp> app = ((KeyValuePair<string, StartedApp>)unregisteredAppsDataGrid.SelectedItem);
                // The key is stored as the registeredApps key and later compared with
                // StartedApp.path to find the new row again.
                string appName = app.Key;

                // [設定画面-詳細設定-自動色調-起動中のアプリケーション]を[設定画面-詳細設定-自動色調-割り当て済みのアプリケーション]に追加
                uint colorMode = (uint)colorModeComboBox.SelectedValue;
                // Indexer assignment, so registering an app already present overwrites its color
                // mode instead of throwing.
                App.appController.settingController.autoColorModeConfigTemp.registeredApps[appName] = colorMode;
                App.appController.autoColorModeController.updateUnregisteredStartedApps(App.appController.settingController.autoColorModeConfigTemp.registeredApps.Keys.ToList());
                App.appController.autoColorModeController.updateRegisteredApps(App.appController.settingController.autoColorModeConfigTemp.registeredApps);
                App.appController.autoColorModeController.unstartedApps.Remove(appName); // 起動したら登録する
                App.appController.autoColorModeController.updateUnstartedApps();

                // DataGrid更新
                var (_, registeredApps) = updateGridViews();
                // Indices of the returned list follow the name-sorted grid order; e.g. with
                // registered names A and C, adding B gives a match at index 1, which selects the
                // middle row.
                for (int i = 0; i < registeredApps.Count; i++)
                {
                    if (registeredApps[i].path == appName)
                    {
                        this.registeredAppsDataGrid.SelectedIndex = i;
                        // If no path matches, both grids stay unselected, since updateGridViews
                        // cleared them.
                        return;
                    }
                }
            }
        }

        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            if (registeredAppsDataGrid.SelectedIndex >= 0)
            {
                // [設定画面-詳細設定-自動色調-割り当て済みのアプリケーション]を取得
                StartedApp app = ((KeyValuePair<StartedApp, string>)registeredAppsDataGrid.SelectedItem).Key;
                string appName = app.path;

                // [設定画面-詳細設定-自動色調-割り当て済みのアプリケーション]を[設定画面-詳細設定-自動色調-起動中のアプリケーション]に戻す
                App.appController.settingController.autoColorModeConfigTemp.registeredApps.Remove(appName);
                App.appController.autoColorModeController.updateUnregisteredStartedApps(App.appController.settingController.autoColorModeConfigTemp.registeredApps.Keys.ToList());
                App.appController.autoColorModeController.updateRegisteredApps(App.appController.settingController.autoColorModeConfigTemp.registeredApps);
                // The removed app is put back into unstartedApps under its path before
                // updateUnstartedApps runs.
                App.appController.autoColorModeController.unstartedApps[appName] = app;
                App.appController.autoColorModeController.updateUnstartedApps();

                // DataGrid更新
                var (unregisteredApps, _) = updateGridViews();
                // If no running app matches the path, neither grid keeps a selection.
                for (int i = 0; i < unregisteredApps.Count; i++)
                {
                    if (unregisteredApps[i].path == appName)
                    {
                        this.unregisteredAppsDataGrid.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        private void registeredAppsDataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            unregisteredAppsDataGrid.SelectedIndex = -1;
        }

        private void registeredAppsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
        }

        private void defaultColorModeEnabledCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            updateControls();
        }

        private void defaultColorModeEnabledCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            updateControls();
        }

        private void defaultColorModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same preview rule as the color mode combo box: skipped during initialization and
            // while the value is null.
            if (!_initial && defaultColorModeComboBox.SelectedValue != null)
            {
                uint colorMode = (uint)defaultColorModeComboBox.SelectedValue;
                lock (App.appController.monitorController.lockObject)
                {
                    App.appController.logController.logger.Debug("lock");
                    App.appController.monitorController.changeMonitorsColorMode(colorMode);
                }
                App.appController.logController.logger.Debug("unlock");
            }
        }

        // DataGridのSourceを更新
        private (List<StartedApp>, List<StartedApp>) updateGridViews()
        {
            // OrderBy is deferred, so the grid enumerates the sorted query itself; the returned
            // list is built from the same sorted sequence so callers can map a path to a row
            // index.
            var unregisteredAppsSorted = App.appController.autoColorModeController.unregisteredStartedApps.OrderBy(pair => pair.Value.name);
            unregisteredAppsDataGrid.ItemsSource = null;
            unregisteredAppsDataGrid.ItemsSource = unregisteredAppsSorted;
            List<StartedApp> unregisteredApps = unregisteredAppsSorted.ToDictionary(sorted => sorted.Key, sorted => sorted.Value).Values.ToList();

            var registeredAppsSorted = App.appController.autoColorModeController.registeredApps.OrderBy(pair => pair.Key.name);
            registeredAppsDataGrid.ItemsSource = null;
            registeredAppsDataGrid.ItemsSource = registeredAppsSorted;
            // Registered apps are keyed by StartedApp, so the keys supply the StartedApp list
            // here.
            List<StartedApp> registeredApps = registeredAppsSorted.ToDictionary(sorted => sorted.Key, sorted => sorted.Value).Keys.ToList();

            // Rebinding leaves both grids unselected; add and remove reselect the moved app
            // afterwards.
            unregisteredAppsDataGrid.SelectedIndex = -1;
            registeredAppsDataGrid.SelectedIndex = -1;

            return (unregisteredApps, registeredApps);
        }

        private void updateControls()
        {
            // Turning auto mode off also clears both grid selections, so the checks below then
            // leave add and remove disabled.
            if (autoColorModeEnabledCheckBox.IsChecked == true)
            {
                unregisteredAppsDataGrid.IsEnabled = true;
                colorModeComboBox.IsEnabled = true;
                addButton.IsEnabled = true;
                removeButton.IsEnabled = true;
                registeredAppsDataGrid.IsEnabled = true;
                defaultColorModeEnabledCheckBox.IsEnabled = true;
            }
            else
            {
                unregisteredAppsDataGrid.SelectedIndex = -1;
                unregisteredAppsDataGrid.IsEnabled = false;
                colorModeComboBox.IsEnabled = false;
                addButton.IsEnabled = false;
                removeButton.IsEnabled = false;
                registeredAppsDataGrid.SelectedIndex = -1;
                registeredAppsDataGrid.IsEnabled = false;
                defaultColorModeEnabledCheckBox.IsEnabled = false;
            }

            // Overrides the enable set above: add needs both a selected running app and a selected
            // color mode, e.g. auto mode on with no row selected still leaves add disabled.
            if (unregisteredAppsDataGrid.SelectedIndex >= 0 && colorModeComboBox.SelectedIndex >= 0)
            {
                addButton.IsEnabled = true;
            }
            else
            {
                addButton.IsEnabled = false;
            }

            if (registeredAppsDataGrid.SelectedIndex >= 0)
            {
                removeButton.IsEnabled = true;
            }
            else
            {
                removeButton.IsEnabled = false;
            }

            // The default mode combo box needs both check boxes ticked; ticking only the default
            // check box with auto mode off keeps it disabled.
            if (autoColorModeEnabledCheckBox.IsChecked == true && defaultColorModeEnabledCheckBox.IsChecked == true)
            {
                defaultColorModeComboBox.IsEnabled = true;
            }
            else
            {
                defaultColorModeComboBox.IsEnabled = false;
            }

            updateInfoPanels();
        }

        private void updateInfoPanels()
        {
            this.usbNotConnectedLabel.Visibility = Visibility.Collapsed;
            // The label is shown only when no supported monitor is found.
            if (App.appController.monitorController.supportedMonitorList().Count == 0)
            {
                this.usbNotConnectedLabel.Visibility = Visibility.Visible;
            }

        }

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            // _initial is raised around the default restore and combo box reset so neither
            // triggers a monitor preview.
            _initial = true;
            App.appController.settingController.restoreDefault(SettingController.SettingType.AutoColorMode);
            colorModeComboBox.SelectedIndex = 0; // [設定-詳細設定-自動色調-色調選択]のE9452
            _initial = false;

            // The grids are rebuilt from the temporary config's registeredApps after
            // restoreDefault, with unstartedApps emptied.
            App.appController.autoColorModeController.updateUnregisteredStartedApps(App.appController.settingController.autoColorModeConfigTemp.registeredApps.Keys.ToList());
            App.appController.autoColorModeController.updateRegisteredApps(App.appController.settingController.autoColorModeConfigTemp.registeredApps);
            App.appController.autoColorModeController.unstartedApps.Clear();

            updateGridViews();
            unregisteredAppsDataGrid.SelectedIndex = -1;
            registeredAppsDataGrid.SelectedIndex = -1;

            updateControls();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.logController.logger.Debug("Click");

            // The live config is initialized from a copy, so later edits to the temporary config
            // do not reach it before the next OK; serialize then stores the live config.
            App.appController.settingController.autoColorModeConfig.init(App.appController.settingController.autoColorModeConfigTemp.getCopy());
            App.appController.settingController.serialize();

            App.appController.autoColorModeController.onOK();
            App.appController.windowController.switchPage(WindowController.WindowType.Home, true);
            // Dropping the snapshot keeps the previewed modes; a later restoreMonitorsColorMode
            // call has nothing to write back.
            _colorModesBk.Clear();
        }
    }
}
