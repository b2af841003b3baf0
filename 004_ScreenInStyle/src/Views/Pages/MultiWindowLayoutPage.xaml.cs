/*
 * Sets up a hotkey that applies a multi-window layout, letting the user pick an input source, a
 * USB port and a sound port for each window. When the page becomes visible it loads the chosen
 * layout into the view model and builds one Port per layout region, with picture positions inside
 * the 620x260 editor. Every port change runs a reconciliation that keeps the USB and sound marks
 * on one port and swaps duplicate input choices. The OK handler copies the layout, the port inputs
 * and the USB and sound indices into the temporary hotkey action, then returns to the hotkey page.
 * The visibility handler must have run first, since it fills layoutPattern and ports.
 */
using ScreenInStyle.Controllers;
using ScreenInStyle.Common.Layout;
using ScreenInStyle.Models;
using ScreenInStyle.Models.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using static ScreenInStyle.Views.Pages.MultiWindowLayoutPageViewModel;

namespace ScreenInStyle.Views.Pages
{
    public partial class MultiWindowLayoutPage : UserControl
    {
        /// <summary>
        /// Shared by every handler here and set as DataContext, so the page's bindings and this
        /// code read the same ports collection and layoutPattern.
        /// </summary>
        private MultiWindowLayoutPageViewModel _vm;

        public MultiWindowLayoutPage()
        {
            this.InitializeComponent();
            _vm = new MultiWindowLayoutPageViewModel();
            this.DataContext = _vm;
        }

        /// <summary>
        /// Runs on both show and hide; NewMethod only acts when the new value is true.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NewMethod(e);
        }
        /// <summary>
        /// Runs after any port or view-model property change and applies three independent rules:
        /// USB, sound, and then the input selections.
        /// </summary>
        private void _vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // USBの値代入の処理
            // _vm.portsはそれぞれ左写真から右写真まででIndex 0-3が入る
            // 0-3のIndexの中でTrueになっている数字を数える
            int usbCheckedCount = _vm.ports.Where(port => port.IsUsbChecked).Count();
            // Zero checked means the user just cleared the only checked port, so the previous
            // state is restored. Example: prev [T,F,F,F], user unchecks port 0, count is 0, and
            // port 0 becomes T again.
            if (usbCheckedCount == 0)
            {
                foreach (HotkeyAction.Port port in _vm.ports)
                {
                    // 右クリックで解除したposition
                    // ただし前回までに入っていた数字はもとに戻す
                    port.IsUsbChecked = port.prevIsUsbChecked;
                }
            }
            else if (usbCheckedCount > 1)
            {
                // Two checked means one was just added. Example: prev [T,F,F,F], user checks port
                // 2, giving [T,F,T,F]. Port 0 (T/T) is cleared in both fields and port 2 (T/F)
                // gets prev T, leaving only port 2 checked.
                foreach (HotkeyAction.Port port in _vm.ports)
                {
                    // 新しく値をセットされたやつは前回分に入れる
                    if (port.IsUsbChecked == true && port.prevIsUsbChecked == false) { 
                        port.prevIsUsbChecked = true;
                        continue;
                    }

                    // 前回IsTrueだった奴らはFalseにする（上から順になされるためもう入力は求めない）
                    if (port.IsUsbChecked == true && port.prevIsUsbChecked == true)
                    {
                        port.IsUsbChecked = false;
                        port.prevIsUsbChecked = false;
                    }
                }
            }

            // 音声の値代入の処理
            int soundCheckedCount = _vm.ports.Where(port => port.IsSoundChecked).Count();
            // Same rule as for USB, applied to the sound marks.
            if (soundCheckedCount == 0)
            {
                foreach (HotkeyAction.Port port in _vm.ports)
                {
                    // 右クリックで解除したposition
                    // ただし前回までに入っていた数字はもとに戻す
                    port.IsSoundChecked = port.prevIsSoundChecked;
                }
            }
            else if (soundCheckedCount > 1)
            {
                foreach (HotkeyAction.Port port in _vm.ports)
                {
                    // 新しく値をセットされたやつは前回分に入れる
                    if (port.IsSoundChecked == true && port.prevIsSoundChecked == false)
                    {
                        port.prevIsSoundChecked = true;
                        continue;
                    }

                    // 前回IsTrueだった奴らはFalseにする（上から順になされるためもう入力は求めない）
                    if (port.IsSoundChecked == true && port.prevIsSoundChecked == true)
                    {
                        port.IsSoundChecked = false;
                        port.prevIsSoundChecked = false;
                    }
                }
            }

            // ポートに対する入力の値代入の処理
            IEnumerable<HotkeyAction.Port> query = _vm.ports.Where(port => port.SelectedValue != port.prevSelectedValue);
            // Acts only when exactly one port's selection differs from its previous value; with
            // zero or several, nothing is changed and no previous value is updated.
            if (query.Count() == 1)
            { 
                HotkeyAction.Port updatePort = query.First();
                // 入力を変更したやつ以外に同じやつがあれば、前回のやつに置き換える
                List<HotkeyAction.Port> sameSeletedPort = _vm.ports.Where(port => port.SelectedValue == updatePort.SelectedValue && port.SelectedValue == port.prevSelectedValue).ToList();

                // Saved before the next line overwrites it, because it is handed to the port that
                // held the same input.
                string prevSelectedValue = updatePort.prevSelectedValue;

                updatePort.prevSelectedValue = updatePort.SelectedValue;

                // Swaps inputs. Example: port A has HDMI1 and port B has HDMI2; the user picks
                // HDMI2 on A, so B takes HDMI1. B's prev is set before its SelectedValue, so B
                // never looks like a new change to this method.
                if (sameSeletedPort.Count() == 1)
                {
                    var port = sameSeletedPort.First();
                    port.prevSelectedValue = prevSelectedValue;
                    port.SelectedValue = prevSelectedValue;
                }

            }
        }

        /// <summary>
        /// Rebuilds ports from the current layout's regions, using the monitor of the temporary
        /// action's model.
        /// </summary>
        private void generate_port_list(string id, ObservableCollection<HotkeyAction.Port> ports)
        {
            string product = App.appController.windowController.temporaryAction.model;
            string serial = App.appController.monitorController.supportedMonitorList().FirstOrDefault(x => x.product == product).serial;

            // Ports take initial input selections from this list by index, so the monitor needs at
            // least as many inputs as the layout has windows.
            List<string> inputPorts = App.appController.capabilityController.monitorCapabilities.Find(x => x.product == product).inputPorts.Values.ToList();
            // 分割表示画面でUSBウィンドウがレイアウト編集時にサポートされているか
            bool isSplitDisplaySettingsUsbWindowSupported = App.appController.monitorController.isSplitDisplaySettingsUsbWindowSupported(serial, product);
            // 領域情報
            Regions regions = _vm.layoutPattern.GetEditRegions(new System.Drawing.Rectangle(0, 0, 620, 260));

            // 画像の大きさ W: 130, H: 92
            // オフセット量をレイアウトウィンドウの大きさ620x260x2から取得している @10/26現在のレイアウト編集画面の範囲W620xH260
            // X と Y を逆にする 620-X, 260-Y

            System.Windows.Size imageSize = new System.Windows.Size(130, 92);
            // Cleared first so that showing the page again does not add ports a second time.
            ports.Clear();
            // A canvas layout gets two ports, both placed from region 1: one mirrored through the
            // editor's centre and one centred on the region.
            if (_vm.layoutPattern.Type == "canvas")
            {
                System.Drawing.Rectangle psRegion = regions.ToList()[1];

                // センターの座標を計算
                int psCen_X = psRegion.X + psRegion.Width / 2;
                int psCen_Y = psRegion.Y + psRegion.Height / 2;

                // 写真ウィンドウの左上の座標計算
                int psWnd_X = (int)(620 - psCen_X - imageSize.Width / 2);
                int psWnd_Y = (int)(260 - psCen_Y - imageSize.Height / 2);


                HotkeyAction.Port port1 = new HotkeyAction.Port(inputPorts[0], psWnd_X, psWnd_Y, false, true, true, inputPorts, isSplitDisplaySettingsUsbWindowSupported);
                // Each port's own changes are routed into the same reconciliation as the view
                // model's.
                port1.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) => {
                    _vm_PropertyChanged(sender, e);
                };
                ports.Add(port1);

                // Same example: 500-65 = 435 and 150-46 = 104, the picture centred on the region.
                int pbXY_X = (int)(psCen_X - imageSize.Width / 2);
                int pbXY_Y = (int)(psCen_Y - imageSize.Height / 2);

                HotkeyAction.Port port2 = new HotkeyAction.Port(inputPorts[1], pbXY_X, pbXY_Y, false, false, false, inputPorts, isSplitDisplaySettingsUsbWindowSupported);
                port2.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) => {
                    _vm_PropertyChanged(sender, e);
                };
                ports.Add(port2);

            }
            else
            {
                int i = 0;
                foreach (System.Drawing.Rectangle rect in regions)
                {
                    // Centres the 130x92 picture in the region. Example: rect (0,0,310,260) gives
                    // 0+155-65 = 90 and 0+130-46 = 84.
                    int x = (int)(rect.X + rect.Width / 2 - imageSize.Width / 2);
                    int y = (int)(rect.Y + rect.Height / 2 - imageSize.Height / 2);
                    // Only the first region's port is built with true for the last two flags.
                    bool isTrue = (i == 0 ? true : false);
                    HotkeyAction.Port port = new HotkeyAction.Port(inputPorts[i], x, y, false, isTrue, isTrue, inputPorts, isSplitDisplaySettingsUsbWindowSupported);
                    port.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) => {
                        _vm_PropertyChanged(sender, e);
                    };
                    ports.Add(port);
                    i += 1;
                }
            }

            // Kept on the view model so that the OK handler can copy it into the action.
            _vm.isSplitDisplaySettingsUsbWindowSupported = isSplitDisplaySettingsUsbWindowSupported;
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.windowController.switchPage(WindowController.WindowType.HotkeyMultiWindowLayoutSelect, false);
        }

        /// <summary>
        /// Confirms compatibility mode if needed, writes the edited layout into the temporary
        /// action and stores that action in the temporary config.
        /// </summary>
        private async void okButton_Click(object sender, RoutedEventArgs e)
        {
            bool isContinue = true;
            if (!App.appController.settingController.otherConfig.allowUseCompatibilityMode)
            {
                // Shown only while the flag is false; once the user accepts, the flag is set to
                // true and later saves skip the dialog.
                isContinue = await this._confirmModal.ShowModalWindow();
            }
            if (!isContinue) { return; }
            App.appController.settingController.otherConfig.allowUseCompatibilityMode = true;

            MonitorCapability monitorCapability = App.appController.capabilityController.monitorCapabilities.Find(x => x.product == App.appController.windowController.temporaryAction.model);
            List<string> inputPorts = monitorCapability.inputPorts.Values.ToList();
            // Maps a port name back to its key in inputPorts and returns 300 when no name matches.
            Func<string, uint> inputPort = (string port_name) => {
                foreach (KeyValuePair<uint, string> pair in monitorCapability.inputPorts)
                {
                    if (pair.Value == port_name)
                    {
                        return pair.Key;
                    }
                }
                return 300;
            };
            // Index of the first port with IsUsbChecked set, or 0 when none is set.
            Func<ObservableCollection<HotkeyAction.Port>, uint> indexForRightClick = ports =>
            {
                for (int i = 0; i < ports.Count; ++i)
                {
                    if (ports[i].IsUsbChecked)
                    {
                        return (uint)i;
                    }
                }
                return 0;
            };

            // Index of the first port with IsSoundChecked set, or 0 when none is set.
            Func<ObservableCollection<HotkeyAction.Port>, uint> indexForLeftClick = ports =>
            {
                for (int i = 0; i < ports.Count; ++i)
                {
                    if (ports[i].IsSoundChecked)
                    {
                        return (uint)i;
                    }
                }
                return 0;
            };


            {
                HotkeyAction action = App.appController.windowController.temporaryAction;
                action.layoutId = _vm.layoutPattern.Id;
                action.displayMode = (uint)(_vm.layoutPattern.DisplayMode);
                action.layout = _vm.layoutPattern.Layout;
                action.usbSelection = indexForRightClick(_vm.ports);
                action.soundSelection = indexForLeftClick(_vm.ports);
                action.pinpWindowPos = _vm.layoutPattern.PinPWindowPos;
                action.isSplitDisplaySettingsUsbWindowSupported = _vm.isSplitDisplaySettingsUsbWindowSupported;
                // A window size is stored only for layouts with a PinP position, and it is read
                // from the combo box.
                if(_vm.layoutPattern.PinPWindowPos is null)
                {
                    action.pinpWindowSize = null;
                }
                else
                {
                    action.pinpWindowSize = (uint)pinpWindowSizeComboBox.SelectedValue;
                }
                List<uint> multiWindowPorts = new List<uint>();
                // Follows the order of ports, so entry i is the input for region i.
                foreach (HotkeyAction.Port port in _vm.ports)
                {
                    multiWindowPorts.Add(inputPort(port.SelectedValue));
                }
                action.multiWindowPorts = multiWindowPorts;

                // Removes any action with the same keys and model whose serial matches, or where
                // either side allows any serial, so the new action replaces it instead of creating
                // a clash.
                App.appController.settingController.hotkeyConfigTemp.hotkeyActions.RemoveAll(a =>
                    a.modifierKey == action.modifierKey && a.keyCode == action.keyCode && a.model == action.model && (a.serial == action.serial || a.IsAnySerial || action.IsAnySerial)
                );
                App.appController.settingController.hotkeyConfigTemp.hotkeyActions.Add(action);
            }
            App.appController.windowController.switchPage(WindowController.WindowType.Hotkey, false);
        }

        /// <summary>
        /// Runs the page setup each time the page is shown.
        /// </summary>
        private void NewMethod(DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Read from the layout item chosen on the selection page; generate_port_list
                // depends on it.
                _vm.layoutPattern = App.appController.windowController.temporaryLayoutItem.Layout;
                generate_port_list(_vm.layoutPattern.Id, _vm.ports);

                _vm.PropertyChanged += _vm_PropertyChanged;

                // Shows the size choice only for layouts that have a PinP window position,
                // matching the check in okButton_Click.
                _vm.displayPinPWindowSizeList = (App.appController.windowController.temporaryLayoutItem.Layout.PinPWindowPos is null)?Visibility.Hidden:Visibility.Visible;
                _vm.pinpWindowSizeList = new List<PinPWindowSize>()
                {
                    new PinPWindowSize() { label = ScreenInStyleCommon.Resources.Strings.AppStrings.pbyp_pinp_small_window_size_large, value = 2 },
                    new PinPWindowSize() { label = ScreenInStyleCommon.Resources.Strings.AppStrings.pbyp_pinp_small_window_size_small, value = 1 },
                };

                // Closes any confirmation dialog that is still open from an earlier visit.
                _confirmModal.CloseModalWindow();
                // logger
                App.appController.logController.logger.Debug("IsVisibleChanged");
            }
        }
    }
}
