using ScreenInStyle.Controllers;
using ScreenInStyle.Models;
using ScreenInStyle.Models.Common;
using ScreenInStyle.Models.Settings;
using ScreenInStyle.Models.Slicer;
using ScreenInStyle.Views.Slicer;
using ScreenInStyleCommon.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// 画面レイアウト (Slicer) 設定画面。モニターごとのレイアウト割り当てとカスタムレイアウトを編集し、
    /// OK で SlicerConfig に保存する (ConfigurationChanged で SlicerController が作り直す)。
    /// </summary>
    public partial class SlicerPage : UserControl
    {
        /// <summary>A monitor choice: one monitor, every monitor of a model ("any" serial), or all monitors.</summary>
        private class MonitorChoice
        {
            public string Product { get; set; }
            public string Serial { get; set; }
            public string DisplayName { get; set; }
            public Monitor Monitor { get; set; }
        }

        /// <summary>A row of the registered list.</summary>
        private class RegisteredItem
        {
            public SlicerConfigItem Item { get; set; }
            public string Key { get; set; }
            public string Value { get; set; }
        }

        private List<SlicerConfigItem> _items = new List<SlicerConfigItem>();
        private List<ILayout> _customLayouts = new List<ILayout>();

        /// <summary>The custom layout editor while it is open.</summary>
        private OverlayCustomLayoutWindow _editWindow;

        public SlicerPage()
        {
            InitializeComponent();

            guideLabel.Content = AppStrings.note_screenLauout_guide;
            slicerEnabledCheckBox.Content = AppStrings.screenLayoutEnabled;
            rightClickControlEnabledCheckBox.Content = AppStrings.screenLayoutRightClickControlEnabled;
            monitorLabel.Content = AppStrings.monitor;
            layoutLabel.Content = AppStrings.layout;
            addCustomLayoutButton.Content = AppStrings.customLayoutAddTip;
            editCustomLayoutButton.Content = AppStrings.customLayoutEditTip;
            deleteCustomLayoutButton.Content = AppStrings.customLayoutDeleteTip;
            registeredMonitorColumn.Header = AppStrings.monitor;
            registeredLayoutColumn.Header = AppStrings.layout;
            resetButton.Content = AppStrings.reset;
            okButton.Content = AppStrings.ok;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                App.appController.logController.logger.Debug("IsVisibleChanged");

                // 設定を復元。編集は写しに対して行い、OK で保存する
                App.appController.settingController.deserialize();
                var config = App.appController.settingController.slicerConfig;
                slicerEnabledCheckBox.IsChecked = config.IsEnabled;
                rightClickControlEnabledCheckBox.IsChecked = config.IsRightClickControlEnabled;
                _items = new List<SlicerConfigItem>(config.Items);
                _customLayouts = new List<ILayout>(config.CustomLayout);

                var monitors = App.appController.monitorController.supportedMonitorList().OrderBy(m => m.formattedName).ToList();
                var choices = monitors.Select(m => new MonitorChoice { Product = m.product, Serial = m.serial, DisplayName = m.formattedName, Monitor = m }).ToList();
                choices.AddRange(monitors.GroupBy(m => m.product).Select(g => new MonitorChoice
                {
                    Product = g.Key,
                    Serial = SlicerConfigItem.Constants.AnyKey,
                    DisplayName = string.Format(AppStrings.allSerialNumberProductName, g.Key),
                    Monitor = g.First(),
                }));
                choices.Add(new MonitorChoice { Product = SlicerConfigItem.Constants.AnyKey, Serial = SlicerConfigItem.Constants.AnyKey, DisplayName = AppStrings.allMonitor });
                monitorComboBox.ItemsSource = choices;
                monitorComboBox.SelectedIndex = 0;

                refresh();
            }
            else
            {
                closeEditor();
            }
        }

        private static string layoutName(ILayout layout)
        {
            var names = (layout as GeneralLayout)?.Names;
            return names?.GetValueOrDefault(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                ?? names?.GetValueOrDefault("en") ?? layout.Id;
        }

        private string monitorName(SlicerConfigItem item)
        {
            switch (item.Type)
            {
                case ConfigType.All: return AppStrings.allMonitor;
                case ConfigType.Product: return string.Format(AppStrings.allSerialNumberProductName, item.Product);
                default: return item.Product + " " + item.Serial;
            }
        }

        /// <summary>Presets first, then the custom layouts being edited.</summary>
        private List<ILayout> allLayouts()
        {
            return (App.appController.capabilityController.slicerLayoutPresets ?? new List<ILayout>()).Concat(_customLayouts).ToList();
        }

        private void refresh()
        {
            var selectedId = (layoutListBox.SelectedItem as KeyValuePair<ILayout, string>?)?.Key.Id;
            var layouts = allLayouts();
            layoutListBox.ItemsSource = layouts.Select(l => new KeyValuePair<ILayout, string>(l,
                _customLayouts.Contains(l) ? AppStrings.custom + ": " + layoutName(l) : layoutName(l))).ToList();
            layoutListBox.SelectedIndex = Math.Max(0, layouts.FindIndex(l => l.Id == selectedId));

            registeredDataGrid.ItemsSource = _items.Select(i => new RegisteredItem
            {
                Item = i,
                Key = monitorName(i),
                Value = layouts.Where(l => l.Id == i.LayoutId).Select(layoutName).FirstOrDefault() ?? i.LayoutId,
            }).ToList();

            updateControls();
        }

        private void updateControls()
        {
            slicerSettingsGrid.IsEnabled = slicerEnabledCheckBox.IsChecked == true;
            rightClickControlEnabledCheckBox.IsEnabled = slicerEnabledCheckBox.IsChecked == true;
            var layout = (layoutListBox.SelectedItem as KeyValuePair<ILayout, string>?)?.Key;
            addButton.IsEnabled = monitorComboBox.SelectedItem != null && layout != null;
            removeButton.IsEnabled = registeredDataGrid.SelectedItem != null;
            editCustomLayoutButton.IsEnabled = layout is GridLayout && _customLayouts.Contains(layout);
            deleteCustomLayoutButton.IsEnabled = layout != null && _customLayouts.Contains(layout);
        }

        private void slicerEnabledCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            updateControls();
        }

        private void monitorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
        }

        private void layoutListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
        }

        private void registeredDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            if (monitorComboBox.SelectedItem is not MonitorChoice choice) return;
            if (layoutListBox.SelectedItem is not KeyValuePair<ILayout, string> layout) return;

            // One layout per monitor choice: an earlier entry for the same choice is replaced.
            _items.RemoveAll(i => i.Product == choice.Product && i.Serial == choice.Serial);
            _items.Add(new SlicerConfigItem { Product = choice.Product, Serial = choice.Serial, LayoutId = layout.Key.Id });
            refresh();
        }

        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            if (registeredDataGrid.SelectedItem is not RegisteredItem item) return;

            _items.Remove(item.Item);
            refresh();
        }

        private void addCustomLayoutButton_Click(object sender, RoutedEventArgs e)
        {
            // A new custom layout starts as one region over the whole screen.
            var layout = new GridLayout(new Dictionary<string, string>(), new List<double> { 1.0 }, new List<double> { 1.0 }, new List<List<int>> { new List<int> { 0 } });
            string name = AppStrings.custom + " " + (_customLayouts.Count + 1);
            layout.changeIdentifier("custom-" + Guid.NewGuid().ToString("N"), name, name);
            openEditor(layout, isNew: true);
        }

        private void editCustomLayoutButton_Click(object sender, RoutedEventArgs e)
        {
            if ((layoutListBox.SelectedItem as KeyValuePair<ILayout, string>?)?.Key is not GridLayout source) return;

            // The editor works on a copy; the list entry is replaced only on OK.
            var layout = new GridLayout(new Dictionary<string, string>(source.Names), new List<double>(source.Rows), new List<double>(source.Columns),
                source.CellMap.Select(r => new List<int>(r)).ToList());
            layout.changeIdentifier(source.Id, source.Names.GetValueOrDefault("ja") ?? layoutName(source), source.Names.GetValueOrDefault("en") ?? layoutName(source));
            openEditor(layout, isNew: false);
        }

        private void deleteCustomLayoutButton_Click(object sender, RoutedEventArgs e)
        {
            if ((layoutListBox.SelectedItem as KeyValuePair<ILayout, string>?)?.Key is not ILayout layout) return;

            _customLayouts.Remove(layout);
            // Assignments to the deleted layout go with it.
            _items.RemoveAll(i => i.LayoutId == layout.Id);
            refresh();
        }

        /// <summary>
        /// Opens the custom layout editor over the selected monitor's screen (the primary screen
        /// for "all monitors"). Click adds a divide line, dragging moves one, right-click turns the
        /// bar and removes a line; the dialog's OK keeps the layout.
        /// </summary>
        private void openEditor(GridLayout layout, bool isNew)
        {
            closeEditor();

            var monitor = (monitorComboBox.SelectedItem as MonitorChoice)?.Monitor;
            var screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName == monitor?.vgaDeviceName)
                ?? System.Windows.Forms.Screen.PrimaryScreen;

            var window = new OverlayCustomLayoutWindow(new OverlayCustomLayoutOptions { Topmost = true });
            window.Dialog = new OverlayDialog();
            var edit = new SlicerScreenCustomLayoutEdit(screen, layout, window);
            window.SetLayout(edit);

            window.Dialog.OkCallback += (o, args) =>
            {
                var edited = edit.Layout;
                if (isNew)
                {
                    _customLayouts.Add(edited);
                }
                else
                {
                    int index = _customLayouts.FindIndex(l => l.Id == edited.Id);
                    _customLayouts[index] = edited;
                }
                closeEditor();
                refresh();
                layoutListBox.SelectedIndex = allLayouts().FindIndex(l => l.Id == edited.Id);
            };
            window.Dialog.NgCallback += (o, args) => closeEditor();

            _editWindow = window;
            window.ShowPreview();
        }

        private void closeEditor()
        {
            _editWindow?.ClosePreview();
            _editWindow = null;
        }

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            var config = new SlicerConfig();
            slicerEnabledCheckBox.IsChecked = config.IsEnabled;
            rightClickControlEnabledCheckBox.IsChecked = config.IsRightClickControlEnabled;
            _items = new List<SlicerConfigItem>(config.Items ?? new List<SlicerConfigItem>());
            _customLayouts = new List<ILayout>(config.CustomLayout ?? new List<ILayout>());
            refresh();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.logController.logger.Debug("Click");

            // init updates the live section in place and raises ConfigurationChanged, so the
            // slicer rebuilds its overlays with the new layouts.
            App.appController.settingController.slicerConfig.init(new SlicerConfig
            {
                IsEnabled = slicerEnabledCheckBox.IsChecked == true,
                IsRightClickControlEnabled = rightClickControlEnabledCheckBox.IsChecked == true,
                Items = _items,
                CustomLayout = _customLayouts,
            });
            App.appController.settingController.serialize();
            App.appController.windowController.switchPage(WindowController.WindowType.Home, true);
        }
    }
}
