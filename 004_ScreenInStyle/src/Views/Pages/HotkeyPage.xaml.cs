/*
 * Edits the keyboard hotkey actions that switch a monitor's input port, its color mode or its
 * multi-window layout, working on a temporary copy of the hotkey settings until OK is pressed.
 * Each time the control becomes visible it reloads and copies the settings, unless a pending
 * temporaryAction shows a return from the layout-selection page, and then refills the monitor and
 * hotkey combo boxes. The monitor selection drives the input port, color mode and screen boxes,
 * and those boxes supply the values for each new action. Add and remove change only
 * hotkeyConfigTemp, which the data grid shows sorted after update_hotkey_action computes each
 * entry's display texts and icon positions. OK copies the temporary config into the live one,
 * saves it and returns to the home page.
 */
using ScreenInStyle.Controllers;
using ScreenInStyle.Models;
using ScreenInStyle.Views.Pages;
using ScreenInStyleCommon.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// HotkeyPage.xaml の相互作用ロジック
    /// </summary>
    public partial class HotkeyPage : UserControl
    {
        /// <summary>
        /// Created once per page instance; keeps the compatibility-mode allowance when the page is
        /// entered and confirms it on OK.
        /// </summary>
        private CompatibilityModeController _compatibilityModeController;

        /// <summary>
        /// setDataContext runs right after InitializeComponent, so the XAML bindings see whatever
        /// hotkeyConfigTemp holds at construction time.
        /// </summary>
        public HotkeyPage()
        {
            InitializeComponent();
            setDataContext();
            _compatibilityModeController = new CompatibilityModeController();
        }

        /// <summary>
        /// The anonymous object captures the current hotkeyConfigTemp instance. IsVisibleChanged
        /// replaces that instance with a fresh copy, so this must be called again afterwards, or
        /// the bindings keep pointing at the old copy.
        /// </summary>
        public void setDataContext()
        {
            DataContext = new
            {
                hotkeyConfig = App.appController.settingController.hotkeyConfigTemp,
            };
        }

        /// <summary>
        /// Fires on both show and hide; all of the work is done only when the control becomes
        /// visible.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                App.appController.logController.logger.Debug("IsVisibleChanged");
                // A non-null temporaryAction means addButton_Click sent the user to the
                // layout-selection page and the user is coming back. In that case the in-progress
                // temporary config is kept; otherwise stored settings are reloaded and any unsaved
                // edits are replaced.
                if (App.appController.windowController.temporaryAction == null)
                {
                    App.appController.settingController.deserialize();
                    // getCopy keeps edits away from hotkeyConfig until okButton_Click copies them
                    // back.
                    App.appController.settingController.hotkeyConfigTemp = App.appController.settingController.hotkeyConfig.getCopy();
                    _compatibilityModeController.KeepAllowUseCompatibilityMode();
                    // Ensure confirmation window is closed when entering this page.
                    _confirmModal.CloseModalWindow();
                }
                // Rebinds to the hotkeyConfigTemp instance that may have just been replaced.
                setDataContext();

                // Reset combobox
                monitorComboBox.ItemsSource = null;
                // The list holds one entry per monitor, followed by one entry per product group;
                // see CreateMonitorListItems.
                var items = CreateMonitorListItems(App.appController.monitorController.supportedMonitorList());
                monitorComboBox.ItemsSource = items;
                // supportedMonitorList is queried again here rather than reusing the list passed
                // to CreateMonitorListItems.
                if (App.appController.monitorController.supportedMonitorList().Count() > 0)
                {
                    // When returning from layout selection in multi-window mode, the monitor
                    // chosen for the pending action is reselected by its formattedName. If no
                    // entry matches, the first entry is used.
                    if (radioButtonPbyPPinP.IsChecked.Value && App.appController.windowController.temporaryAction != null)
                    {
                        var targetMon = items.Where(mon => mon.DisplayName ==
                        App.appController.windowController.temporaryAction.formattedName).FirstOrDefault();
                        if (targetMon != null)
                        {
                            // Only the index is assigned, so the lookup does not depend on which
                            // enumeration of the lazily built items produced the objects.
                            int index = items.ToList().FindIndex(mon => mon.DisplayName ==
                            App.appController.windowController.temporaryAction.formattedName);
                            monitorComboBox.SelectedIndex = index;
                        } else
                        {
                            monitorComboBox.SelectedIndex = 0;
                        }
                    } else
                    {
                        monitorComboBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    // With no supported monitors nothing can be selected, and the dependent
                    // controls are disabled below.
                    monitorComboBox.SelectedIndex = -1;

                    // call only when controls have been enabled,
                    // due to selectionChanged event is not called by this code.
                    if (hotkeyComboBox.IsEnabled)
                    {
                        // hotkey controls are depending on monicorComboBox so we have to call this method here.
                        updateControlsRelatedToMonitorComboBox();
                    }
                }

                // The hotkey box is refilled on every show so it reflects the current candidate
                // list.
                var hotkeyCandidates = App.appController.capabilityController.hotkeyCandidates.ToList();
                hotkeyComboBox.ItemsSource = null;
                hotkeyComboBox.ItemsSource = hotkeyCandidates;
                // Restores the pending action's hotkey by hotkeyText when returning from layout
                // selection. FindLastIndex picks the last candidate if several share the same
                // text; otherwise the first candidate is selected.
                if (radioButtonPbyPPinP.IsChecked.Value && App.appController.windowController.temporaryAction != null)
                {
                    if (hotkeyCandidates.Exists(candidate => candidate.hotkeyText ==
                        App.appController.windowController.temporaryAction.hotkeyText))
                    {
                        int index = hotkeyCandidates.FindLastIndex(candidate => candidate.hotkeyText ==
                            App.appController.windowController.temporaryAction.hotkeyText);
                        hotkeyComboBox.SelectedIndex = index;
                    } else
                    {
                        hotkeyComboBox.SelectedIndex = 0;
                    }
                } else
                {
                    hotkeyComboBox.SelectedIndex = 0;
                }

                // The grid is rebuilt from hotkeyConfigTemp, which may have changed above.
                updateHotkeyActionDataGrid();

                // Runs last, so the enabled state and info panels reflect the refilled boxes.
                updateControls();
            }
        }

        /// <summary>
        /// Applies the enable checkbox to the whole hotkey editing area and refreshes the notice
        /// labels.
        /// </summary>
        private void updateControls()
        {
            if (hotkeyEnabledCheckBox.IsChecked.GetValueOrDefault())
            {
                hotkeyGrid.IsEnabled = true;
            }
            else
            {
                // Clearing the grid selection raises hotkeyActionDataGrid_SelectionChanged, which
                // disables the remove button.
                hotkeyActionDataGrid.SelectedIndex = -1;
                hotkeyGrid.IsEnabled = false;
            }

            updateInfoPanels();
        }

        /// <summary>
        /// Each label is collapsed first and shown again only if its condition holds, so a stale
        /// notice never stays visible.
        /// </summary>
        private void updateInfoPanels()
        {
            // reset info panels
            usbNotConnectedLabel.Visibility = Visibility.Collapsed;
            // The count is read once and used for both notices.
            int supportedMonitorCount = App.appController.monitorController.supportedMonitorList().Count;

            // handle visibility
            if (supportedMonitorCount == 0)
            {
                // No supported monitor is connected.
                usbNotConnectedLabel.Visibility = Visibility.Visible;
            }

            // reset info panels
            daisyChainSignalSwitchNoticeLabel.Visibility = Visibility.Collapsed;

            // handle visibility
            if (supportedMonitorCount > 1
                && App.appController.monitorController.supportedDaizyChainMonitorList().Count > 0)
            {
                // Shown only for two or more supported monitors with at least one daisy-chain
                // monitor. For example, 2 monitors with 1 daisy-chained shows it, while 1 monitor
                // that is daisy-chained does not.
                daisyChainSignalSwitchNoticeLabel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears and rebuilds the grid from hotkeyConfigTemp. Display fields are recomputed on
        /// every action in place before sorting, so edited or newly added entries show current
        /// text.
        /// </summary>
        private void updateHotkeyActionDataGrid()
        {
            // Detaching the source first makes the grid drop its old items before the actions are
            // mutated.
            hotkeyActionDataGrid.ItemsSource = null;

            List<HotkeyAction> hotkeyActions =
                App.appController.settingController.hotkeyConfigTemp.hotkeyActions;

            // update_hotkey_action writes texts, icons and port view models directly onto each
            // HotkeyAction.
            foreach (HotkeyAction hotkeyAction in hotkeyActions)
            {
                update_hotkey_action(hotkeyAction);
            }

            // Sorts by hotkey text, then specific serials before "any" entries (0 before 1), then
            // by model and serial joined together. For example, two Ctrl+1 entries for the same
            // model list the specific serial first and "any" second.
            hotkeyActionDataGrid.ItemsSource = hotkeyActions
                .OrderBy(h => h.hotkeyText)
                .ThenBy(x => x.IsAnySerial ? 1 : 0)
                .ThenBy(x => x.model+x.serial);
            // Replacing the source loses the grid selection, so there is nothing left to remove.
            removeButton.IsEnabled = false;
        }
        /// <summary>
        /// Setting SelectedItem or SelectedIndex in code also lands here whenever the selection
        /// actually changes.
        /// </summary>
        private void monitorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControlsRelatedToMonitorComboBox();
        }

        /// <summary>
        /// Refills the port, color mode and screen boxes for the selected monitor entry, each
        /// starting at its first entry, and sets which controls are enabled. Because it resets
        /// those boxes, any caller that wants specific values must set them after this runs.
        /// </summary>
        private void updateControlsRelatedToMonitorComboBox()
        {
            if (monitorComboBox.SelectedIndex >= 0)
            {
                monitorComboBox.IsEnabled = true;
                monitorLabel.IsEnabled = true;
                hotkeyComboBox.IsEnabled = true;
                hotkeyLabel.IsEnabled = true;
                var item = monitorComboBox.SelectedItem as MonitorItemData;
                // The entry may stand for one monitor or a product group; either way its Monitor
                // provides the capability data used below.
                var selectedMonitor = item?.Monitor;

                inputPortComboBox.ItemsSource = null;
                // inputPorts is a dictionary, so the box's SelectedValue yields a port id that
                // addButton_Click casts to uint?.
                inputPortComboBox.ItemsSource = selectedMonitor.monitorCapability.inputPorts;
                inputPortComboBox.SelectedIndex = 0;
                inputPortComboBox.IsEnabled = true;
                inputPortLabel.IsEnabled = true;

                // Keeps only the global color modes whose key appears among the monitor's color
                // mode ids. For example, global keys {1, 2, 3} and monitor ids {2, 3} give {2, 3}.
                var selectedMonitorColorModes = App.appController.capabilityController.allColorModes
                    .Where(x => selectedMonitor.colorModes.Any(y => y.id == x.Key)).ToDictionary(x => x.Key, x => x.Value);
                colorModeComboBox.ItemsSource = null;
                colorModeComboBox.ItemsSource = selectedMonitorColorModes;
                colorModeComboBox.SelectedIndex = 0;
                colorModeComboBox.IsEnabled = true;
                colorModeLabel.IsEnabled = true;

                inputPortScreenComboBox.ItemsSource = null;
                // The screen selector is offered only when the monitor lists more than one screen.
                // Otherwise it has no source, so its SelectedValue is null and a new action
                // carries no screen.
                if(selectedMonitor.monitorCapability.inputPortScreens != null && selectedMonitor.monitorCapability.inputPortScreens.Count() > 1)
                {
                    inputPortScreenComboBox.ItemsSource = selectedMonitor.monitorCapability.inputPortScreens;
                    inputPortScreenComboBox.SelectedIndex = 0;
                    inputPortScreenComboBox.IsEnabled = true;
                    inputPortScreenLabel.IsEnabled = true;
                }
                else
                {
                    inputPortScreenComboBox.ItemsSource = null;
                    inputPortScreenComboBox.IsEnabled = false;
                    inputPortScreenLabel.IsEnabled = false;
                }

                addButton.IsEnabled = true;
                identifyButton.IsEnabled = true;
                radioButtonSignal.IsEnabled = true;
                radioButtonColorMode.IsEnabled = true;

                // Multi-window layout switching is offered only when the monitor reports support
                // for it.
                if (is_pbyppinp_supported(selectedMonitor))
                {
                    radioButtonPbyPPinP.Visibility = Visibility.Visible;
                }
                else
                {
                    radioButtonPbyPPinP.Visibility = Visibility.Collapsed;
                    // Falls back to the signal option so a hidden radio button never stays the
                    // active choice.
                    if (radioButtonPbyPPinP.IsChecked.Value)
                    {
                        radioButtonSignal.IsChecked = true;
                    }
                }
            }
            else
            {
                // No monitor is selected. The boxes get empty dictionaries rather than null, so
                // they have a source with no entries, and every add or identify path is disabled.
                monitorComboBox.IsEnabled = false;
                monitorLabel.IsEnabled = false;
                hotkeyComboBox.IsEnabled = false;
                hotkeyLabel.IsEnabled = false;

                inputPortComboBox.SelectedIndex = -1;
                inputPortComboBox.ItemsSource = null;
                inputPortComboBox.ItemsSource = new Dictionary<uint, string>();
                inputPortComboBox.IsEnabled = false;

                colorModeComboBox.SelectedIndex = -1;
                colorModeComboBox.ItemsSource = null;
                colorModeComboBox.ItemsSource = new Dictionary<uint, string>();
                colorModeComboBox.IsEnabled = false;
                colorModeLabel.IsEnabled = false;

                inputPortScreenComboBox.SelectedIndex = -1;
                inputPortScreenComboBox.ItemsSource = null;
                inputPortScreenComboBox.ItemsSource = new Dictionary<uint, string>();
                inputPortScreenComboBox.IsEnabled = false;

                inputPortLabel.IsEnabled = false;
                inputPortScreenLabel.IsEnabled = false;

                addButton.IsEnabled = false;
                identifyButton.IsEnabled = false;
                radioButtonSignal.IsEnabled = false;
                radioButtonColorMode.IsEnabled = false;
                radioButtonPbyPPinP.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Loads the selected action back into the editor so it can be inspected or re-added.
        /// Nothing is loaded unless both its hotkey (same modifier and key code) and a monitor
        /// entry (same product, serial compared ignoring case) are present in the boxes.
        /// </summary>
        private void hotkeyActionDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (hotkeyActionDataGrid.SelectedIndex >= 0)
            {
                removeButton.IsEnabled = true;

                HotkeyAction action = (HotkeyAction)hotkeyActionDataGrid.SelectedItem;
                Hotkey hotkey = hotkeyComboBox.Items.Cast<Hotkey>().Where(h => h.modifierKey == action.modifierKey && h.keyCode == action.keyCode).FirstOrDefault();
                MonitorItemData itemData = monitorComboBox.Items.Cast<MonitorItemData>().Where(m => m.Product == action.model && m.Serial.Equals(action.serial, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                if (hotkey != null && itemData != null)
                {
                    hotkeyComboBox.SelectedItem = hotkey;
                    // The monitor must be set before the port, screen and color values. Its change
                    // re-runs updateControlsRelatedToMonitorComboBox, which resets those boxes to
                    // their first entry.
                    monitorComboBox.SelectedItem = itemData;

                    if (action.actionType == HotkeyAction.ActionType.InputPortSwitch)
                    {
                        radioButtonSignal.IsChecked = true;

                        if (action.inputPort != null)
                        {
                            // Selecting by value leaves SelectedIndex at -1 when the monitor no
                            // longer offers that port, so the first port is used instead.
                            inputPortComboBox.SelectedValue = action.inputPort.Value;

                            if (inputPortComboBox.SelectedIndex == -1 && inputPortComboBox.Items.Count > 0)
                            {
                                inputPortComboBox.SelectedIndex = 0;
                            }
                        }

                        if (action.inputPortScreen != null)
                        {
                            // Same fallback as the port: an unknown screen value falls back to the
                            // first screen.
                            inputPortScreenComboBox.SelectedValue = action.inputPortScreen.Value;

                            if (inputPortScreenComboBox.SelectedIndex == -1 && inputPortScreenComboBox.Items.Count > 0)
                            {
                                inputPortScreenComboBox.SelectedIndex = 0;
                            }
                        }
                    }
                    else if (action.actionType == HotkeyAction.ActionType.ColorModeSwitch)
                    {
                        radioButtonColorMode.IsChecked = true;

                        if (action.colorMode != null)
                        {
                            // An unknown color mode id falls back to the first color mode offered
                            // by the monitor.
                            colorModeComboBox.SelectedValue = action.colorMode.Value;

                            if (colorModeComboBox.SelectedIndex == -1 && colorModeComboBox.Items.Count > 0)
                            {
                                colorModeComboBox.SelectedIndex = 0;
                            }
                        }
                    } else if (action.actionType == HotkeyAction.ActionType.MultiWindowLayoutSwitch)
                    {
                        // Only the mode is restored; the layout itself is edited on the
                        // layout-selection page.
                        radioButtonPbyPPinP.IsChecked = true;
                    }
                }
            }
            else
            {
                removeButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds an action from the editor controls according to the checked radio button and
        /// stores it in hotkeyConfigTemp. The multi-window path creates no action here: it parks a
        /// temporaryAction and switches page, and IsVisibleChanged later resumes from that state.
        /// </summary>
        private async void addButton_Click(object sender, RoutedEventArgs e)
        {
            HotkeyAction action = null;
            var item = monitorComboBox.SelectedItem as MonitorItemData;
            if (item == null)
            {
                return;
            }

            if (radioButtonSignal.IsChecked.GetValueOrDefault())
            {
                if (monitorComboBox.SelectedIndex >= 0)
                {
                    var confirmationStatus = true;
                    // Show confirmation window if compatibility mode is disabled.
                    if (!App.appController.settingController.otherConfig.allowUseCompatibilityMode)
                    {
                        // Awaiting the modal keeps the UI responsive; a false result means the
                        // user declined and no action is built.
                        confirmationStatus = await _confirmModal.ShowModalWindow();
                    }
                    if (confirmationStatus)
                    {
                        action = HotkeyAction.getInputPortSwitchAction(
                                        (Hotkey)hotkeyComboBox.SelectedItem,
                                        item.Monitor,
                                        (uint?)inputPortComboBox.SelectedValue,
                                        (uint?)inputPortScreenComboBox.SelectedValue,
                                        isAnySerial(item.Serial)
                                        );
                        // After one confirmation the flag is set, so later input-port additions
                        // skip the dialog.
                        App.appController.settingController.otherConfig.allowUseCompatibilityMode = true;
                    }
                }
            }
            else if (radioButtonColorMode.IsChecked.GetValueOrDefault())
            {
                // A color mode action needs a selected mode; with none, action stays null and
                // nothing is added.
                if (colorModeComboBox.SelectedIndex >= 0)
                {
                    action = HotkeyAction.getColorModeSwitchAction(
                        (Hotkey)hotkeyComboBox.SelectedItem,
                        item.Monitor,
                        (uint?)colorModeComboBox.SelectedValue,
                        isAnySerial(item.Serial)
                        );
                }
            } else if (radioButtonPbyPPinP.IsChecked.GetValueOrDefault())
            {
                // The pending action carries the hotkey and monitor to the layout page; switchPage
                // is passed false here and true in okButton_Click.
                App.appController.windowController.temporaryAction = HotkeyAction.getMultiWindowLayoutSwitchAction(
                    (Hotkey)hotkeyComboBox.SelectedItem,
                    item.Monitor,
                    isAny: isAnySerial(item.Serial)
                    );
                // action is still null on this path, so the block below adds nothing.
                App.appController.windowController.switchPage(WindowController.WindowType.HotkeyMultiWindowLayoutSelect, false);
            }

            // Removes every entry with the same modifier, key and model whose serial matches, or
            // where either side targets any serial. For example, adding Ctrl+1 for serial "any"
            // removes an existing Ctrl+1 for serial "ABC" of the same model.
            if (action != null)
            {
                // delete existing action with the same condition
                App.appController.settingController.hotkeyConfigTemp
                    .hotkeyActions.RemoveAll(a =>
                            a.modifierKey == action.modifierKey
                            && a.keyCode == action.keyCode
                            && a.model == action.model
                            && (a.serial == action.serial || a.IsAnySerial || action.IsAnySerial));

                // Appending to the shared list is what the grid's sorted source reads from.
                App.appController.settingController.hotkeyConfigTemp.hotkeyActions.Add(action);

                updateHotkeyActionDataGrid();
                // Selecting the new entry raises the grid's SelectionChanged, which loads it back
                // into the editor and enables remove.
                hotkeyActionDataGrid.SelectedItem = action;
                hotkeyActionDataGrid.ScrollIntoView(action);
            }
        }

        /// <summary>
        /// Removes the selected entry and any duplicates with identical modifier, key, model and
        /// serial. Unlike adding, "any" is not treated as a wildcard here, so specific-serial
        /// entries for the same key are kept.
        /// </summary>
        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            if (hotkeyActionDataGrid.SelectedIndex >= 0)
            {
                HotkeyAction action = (HotkeyAction)hotkeyActionDataGrid.SelectedItem;
                App.appController.settingController.hotkeyConfigTemp
                    .hotkeyActions.RemoveAll(a =>
                            a.modifierKey == action.modifierKey
                            && a.keyCode == action.keyCode
                            && a.model == action.model
                            && a.serial == action.serial);

                updateHotkeyActionDataGrid();

                // After the rebuild nothing is selected, so the view scrolls back to the top.
                if (hotkeyActionDataGrid.Items.Count > 0)
                {
                    hotkeyActionDataGrid.ScrollIntoView(hotkeyActionDataGrid.Items[0]);
                }
            }
        }

        /// <summary>
        /// Restores the default hotkey settings and refreshes the grid from hotkeyConfigTemp, then
        /// reselects the first monitor and hotkey.
        /// </summary>
        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.settingController.restoreDefault(SettingController.SettingType.Hotkey);
            updateHotkeyActionDataGrid();
            monitorComboBox.SelectedIndex = 0;
            hotkeyComboBox.SelectedIndex = 0;
            updateControls();
        }

        /// <summary>
        /// Commits the edits: the live config is initialised from a further copy, so later edits to
        /// hotkeyConfigTemp do not reach it. The settings are then saved and the hotkey controller
        /// notified before the page switches.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.logController.logger.Debug("Click");
            App.appController.settingController.hotkeyConfig.init(App.appController.settingController.hotkeyConfigTemp.getCopy());
            App.appController.settingController.serialize();
            App.appController.hotkeyController.onOK();
            _compatibilityModeController.ConfirmCompatibilityModeOn();
            App.appController.windowController.switchPage(WindowController.WindowType.Home, true);
        }

        /// <summary>
        /// The checked and unchecked events share one refresh, so both states go through the same
        /// path.
        /// </summary>
        private void hotkeyEnabledCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            updateControls();
        }

        private void hotkeyEnabledCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            updateControls();
        }


        /// <summary>
        /// Shows identifying information on every monitor behind the selected entry, which can be
        /// several for a product group. The button is disabled for the duration, and finally
        /// re-enables it even if the call throws.
        /// </summary>
        private async void identifyButton_Click(object sender, RoutedEventArgs e)
        {
            var item = monitorComboBox.SelectedItem as MonitorItemData;
            var monitors = item?.Monitors;

            identifyButton.IsEnabled = false;
            try
            {
                await App.appController.monitorController.ShowAndHideSpecialInformationForMonitors(monitors);
            }
            finally
            {
                identifyButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Each radio button's Checked event only switches which sub-settings panel is visible.
        /// </summary>
        private void radioButtonSignal_Checked(object sender, RoutedEventArgs e)
        {
            toggleControlsOnRadioButtonSelection(HotkeyAction.ActionType.InputPortSwitch);
        }

        private void radioButtonColorMode_Checked(object sender, RoutedEventArgs e)
        {
            toggleControlsOnRadioButtonSelection(HotkeyAction.ActionType.ColorModeSwitch);
        }

        private void radioButtonPbyPPinP_Checked(object sender, RoutedEventArgs e)
        {
            toggleControlsOnRadioButtonSelection(HotkeyAction.ActionType.MultiWindowLayoutSwitch);
        }

        /// <summary>
        /// Checked events can fire during InitializeComponent, before later-declared named elements
        /// are assigned; the null check skips those early calls.
        /// </summary>
        private void toggleControlsOnRadioButtonSelection(HotkeyAction.ActionType actionType)
        {
            if (inputPortLabel == null
                || inputPortComboBox == null
                || inputPortScreenLabel == null
                || inputPortScreenComboBox == null
                || colorModeLabel == null
                || colorModeComboBox == null
                )
            {
                return;
            }

            if (actionType == HotkeyAction.ActionType.InputPortSwitch)
            {
                inputPortSubSettingControls.Visibility = Visibility.Visible;
                colorModeSubSettingControls.Visibility = Visibility.Collapsed;
                multiWindowSubSettingControls.Visibility = Visibility.Collapsed;
            }
            else if (actionType == HotkeyAction.ActionType.ColorModeSwitch)
            {
                inputPortSubSettingControls.Visibility = Visibility.Collapsed;
                colorModeSubSettingControls.Visibility = Visibility.Visible;
                multiWindowSubSettingControls.Visibility = Visibility.Collapsed;
            } else if (actionType == HotkeyAction.ActionType.MultiWindowLayoutSwitch)
            {
                inputPortSubSettingControls.Visibility = Visibility.Collapsed;
                colorModeSubSettingControls.Visibility = Visibility.Collapsed;
                multiWindowSubSettingControls.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Support is read from the monitor's own flag.
        /// </summary>
        private bool is_pbyppinp_supported(Monitor monitor)
        {
            return monitor.isPbyPPinPAvailable;
        }

        /// <summary>
        /// Fills the display-only fields of one action (column texts, detail text, icon flag,
        /// layout and port icon view models) from its stored ids. Capability names are preferred,
        /// with built-in fallbacks.
        /// </summary>
        private void update_hotkey_action(HotkeyAction hotkeyAction)
        {
            const uint DisplayPortOne = 300;
            const uint DisplayPortTwo = 301;
            const uint HdmiOne = 400;
            const uint HdmiTwo = 401;

            // Prefers the port name from the model's capability. Without one, the fixed ids map to
            // short names, so 301 gives "DP2" and any other id gives the default text.
            Func<uint, MonitorCapability, string> portToString = (port, cap) =>
            {
                if (cap != null && cap.inputPorts.ContainsKey(port))
                {
                    return cap.inputPorts[port];
                }

                return port switch
                {
                    DisplayPortOne => "DP1",
                    DisplayPortTwo => "DP2",
                    HdmiOne => "HDMI1",
                    HdmiTwo => "HDMI2",
                    _ => "Unknwon",
                };
            };

            // Without a capability name, the zero-based screen index is shown one-based, so screen
            // 0 is formatted with 1.
            Func<uint, MonitorCapability, string> screenToString = (screen, cap) =>
            {
                return cap == null || !cap.inputPortScreens.ContainsKey(screen)
                    ? string.Format(AppStrings.screenPosition, screen + 1)
                    : cap.inputPortScreens[screen];
            };

            // Matches the action's model against each capability's product; cap is null when none
            // matches, which both lambdas accept.
            var cap = App.appController.capabilityController.monitorCapabilities.Find(cap => hotkeyAction.model == cap.product);

            if (hotkeyAction.actionType == HotkeyAction.ActionType.InputPortSwitch)
            {
                if (hotkeyAction.inputPort != null)
                {
                    hotkeyAction.inputPortText = portToString(hotkeyAction.inputPort.Value, cap);
                }

                if (hotkeyAction.inputPortScreen != null)
                {
                    hotkeyAction.inputPortScreenText = screenToString(hotkeyAction.inputPortScreen.Value, cap);
                }

                hotkeyAction.colorModeText = "-";
                // With no screen text the detail reads signal plus port; otherwise the screen text
                // follows in parentheses.
                hotkeyAction.detailSettingText = hotkeyAction.inputPortScreenText == null
                    ? AppStrings.signal + ": " + hotkeyAction.inputPortText
                    : AppStrings.signal + ": " + hotkeyAction.inputPortText + " (" + hotkeyAction.inputPortScreenText + ")";
                hotkeyAction.displayIcon = false;
                hotkeyAction.layoutPattern = null;
            }
            else if (hotkeyAction.actionType == HotkeyAction.ActionType.ColorModeSwitch)
            {
                hotkeyAction.inputPortText = "-";
                hotkeyAction.inputPortScreenText = "-";

                // If the color mode id is unknown, colorModeText keeps whatever value it already
                // had.
                if (hotkeyAction.colorMode != null &&
                    App.appController.capabilityController.allColorModes.ContainsKey(hotkeyAction.colorMode.Value))
                {
                    hotkeyAction.colorModeText = App.appController.capabilityController.allColorModes[hotkeyAction.colorMode.Value];
                }

                hotkeyAction.detailSettingText = AppStrings.colorMode + ": " + hotkeyAction.colorModeText;
                hotkeyAction.displayIcon = false;
                hotkeyAction.layoutPattern = null;
            }
            else if (hotkeyAction.actionType == HotkeyAction.ActionType.MultiWindowLayoutSwitch)
            {
                hotkeyAction.detailSettingText = AppStrings.pbypPinP;
                hotkeyAction.displayIcon = true;
                hotkeyAction.layoutPattern = null;
                // The loop does not stop at the first hit, so if several presets share the id the
                // last one wins.
                foreach (Models.PbyPPinP.PbyPPinPLayout layout in App.appController.capabilityController.pbyppinpLayoutPresets)
                {
                    if (layout.Id == hotkeyAction.layoutId)
                    {
                        hotkeyAction.layoutPattern = layout;
                    }
                }

                // We need to create the following view models:
                //   (1) for Rectangles representing regions that needs to take on a particular video source
                //   (2) the size of the input port icon
                //   (3) the position of the input port icon.
                // We do this by retrieving the rectangles that represent editable regions
                // and determining for which port we need to generate a view model.
                var regions = hotkeyAction.layoutPattern.GetEditRegions(new System.Drawing.Rectangle(0, 0, 440, 280)).ToList();
                // The icon size is fixed on the same 440 by 280 preview area used for the regions.
                var iconSize = new System.Windows.Size(130, 92);
                var isUsbReverseSupported = hotkeyAction.isSplitDisplaySettingsUsbWindowSupported;
                // A canvas layout has two icons. The second sits at the centre of the second
                // region, and the main icon sits at the point mirrored through the preview centre.
                // For example, a region centre of (330, 210) gives the second icon (265, 164) and
                // the main icon (440-330-65, 280-210-46) = (45, 24).
                if (hotkeyAction.layoutPattern.Type == "canvas")
                {
                    // Handle the case where we are editing a canvas layout
                    hotkeyAction.ports = new ObservableCollection<HotkeyAction.Port>();
                    var region2 = regions[1];
                    var centerX = region2.X + (region2.Width / 2);
                    var centerY = region2.Y + (region2.Height / 2);
                    var mainPort = portToString(hotkeyAction.multiWindowPorts[0], cap);
                    var pinportPort = portToString(hotkeyAction.multiWindowPorts[1], cap);
                    // A null selection compares unequal to both 0 and 1, so neither icon is
                    // marked.
                    var isUsb0 = hotkeyAction.usbSelection == 0;
                    var isUsb1 = hotkeyAction.usbSelection == 1;
                    var isSound0 = hotkeyAction.soundSelection == 0;
                    var isSound1 = hotkeyAction.soundSelection == 1;

                    var x0 = (int)(440 - centerX - (iconSize.Width / 2));
                    var y0 = (int)(280 - centerY - (iconSize.Height / 2));
                    hotkeyAction.ports.Add(new HotkeyAction.Port(mainPort, x0, y0, true, isUsb0, isSound0, new List<string> { mainPort }, isUsbReverseSupported));
                    var x1 = (int)(centerX - (iconSize.Width / 2));
                    var y1 = (int)(centerY - (iconSize.Height / 2));
                    hotkeyAction.ports.Add(new HotkeyAction.Port(pinportPort, x1, y1, true, isUsb1, isSound1, new List<string> { pinportPort }, isUsbReverseSupported));

                    hotkeyAction.isPinP = true;
                    // Size 1 means small and 2 means large; any other value leaves the text empty.
                    switch (hotkeyAction.pinpWindowSize)
                    {
                        case 1:
                            hotkeyAction.smallWindowSizeText = AppStrings.pbyp_pinp_small_window_size + ":" + AppStrings.pbyp_pinp_small_window_size_small;
                            break;
                        case 2:
                            hotkeyAction.smallWindowSizeText = AppStrings.pbyp_pinp_small_window_size + ":" + AppStrings.pbyp_pinp_small_window_size_large;
                            break;
                        default:
                            hotkeyAction.smallWindowSizeText = "";
                            break;
                    }
                }
                else
                {
                    // Handle the case where we are editing a custom layout
                    hotkeyAction.ports = new ObservableCollection<HotkeyAction.Port>();
                    // One icon per stored port, centred in the region with the same index; this
                    // needs at least as many regions as ports. For example, region (0, 0, 220,
                    // 280) gives x = 110 - 65 = 45 and y = 140 - 46 = 94.
                    for (var i = 0; i < hotkeyAction.multiWindowPorts.Count; i++)
                    {
                        // Create a view model for each region.
                        var region = regions[i];
                        var port = portToString(hotkeyAction.multiWindowPorts[i], cap);
                        var x = (int)(region.X + (region.Width / 2) - (iconSize.Width / 2));
                        var y = (int)(region.Y + (region.Height / 2) - (iconSize.Height / 2));
                        // Only the region whose index equals the selection is marked, and a null
                        // selection marks none.
                        var isUsb = hotkeyAction.usbSelection.HasValue && hotkeyAction.usbSelection.GetValueOrDefault() == i;
                        var isSound = hotkeyAction.soundSelection.HasValue && hotkeyAction.soundSelection.GetValueOrDefault() == i;
                        hotkeyAction.ports.Add(new HotkeyAction.Port(port, x, y, true, isUsb, isSound, new List<string> { port }, isUsbReverseSupported));
                    }

                    hotkeyAction.isPinP = false;
                    hotkeyAction.smallWindowSizeText = null;
                }
            }
        }

        /// <summary>
        /// Returns each monitor on its own, sorted by display name, followed by one entry per
        /// product group, also sorted. The query is deferred, so each enumeration creates new item
        /// objects.
        /// </summary>
        private IEnumerable<MonitorItemData> CreateMonitorListItems(IEnumerable<Monitor> supportedMonitors)
        {
            var individualOnly = supportedMonitors
                .Select(x => new MonitorItemData(x))
                .OrderBy(x => x.DisplayName);
            var groupedByProduct = supportedMonitors
                .GroupBy(x => x.product)
                .Select(x => new MonitorItemData(x))
                .OrderBy(x => x.DisplayName);
            return individualOnly.Concat(groupedByProduct);
        }

        /// <summary>
        /// Compares ignoring case, so "any", "Any" and "ANY" all count as the any-serial marker.
        /// </summary>
        internal static bool isAnySerial(string serial) => serial.Equals("any", StringComparison.OrdinalIgnoreCase);
    }
}
