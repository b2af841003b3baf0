/*
 * Filters the multi-window layout presets down to those the target monitor supports, and edits the
 * layout of the hotkey action being set up. When the page becomes visible, it finds the monitor's
 * serial and asks the monitor controller for the supported layouts of each preset display mode. It
 * passes the matching presets and the current temporary layout item to the view model, and calls
 * Exit when the page is hidden. OK writes the selection back to the window controller before
 * switching pages.
 */
using ScreenInStyle.Controllers;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// MultiWindowLayout選択画面
    /// </summary>
    public partial class MultiWindowLayoutSelectPage : UserControl
    {
        public MultiWindowLayoutSelectPage()
        {
            InitializeComponent();
            IsVisibleChanged += MultiWindowLayoutSelectPage_IsVisibleChanged;
        }

        private void MultiWindowLayoutSelectPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var product = App.appController.windowController.temporaryAction.model;
                var serial = App.appController.windowController.temporaryAction.serial;

                // For an any-serial action, the first supported monitor with the same product
                // supplies the serial; if there is none, the stored serial is kept.
                if (App.appController.windowController.temporaryAction.IsAnySerial)
                {
                    var monitor = App.appController.monitorController.supportedMonitorList().FirstOrDefault(x => x.product == product);
                    if (monitor != null)
                    {
                        serial = monitor.serial;
                    }
                }

                var presets = App.appController.capabilityController.pbyppinpLayoutPresets;
                var supported_layouts = new System.Collections.Generic.Dictionary<uint, uint>();
                // Distinct means each display mode is queried once, however many presets share it.
                foreach (var display_mode in presets.Select(preset => preset.DisplayMode).Distinct())
                {
                    uint current_layout;
                    // Display modes whose query returns false get no entry, so every preset using
                    // them is filtered out below.
                    if (App.appController.monitorController.getSupportedLayout(serial, product, display_mode, out current_layout))
                    {
                        supported_layouts[display_mode] = current_layout;
                    }
                }

                var filtered_presets = presets.Where(preset =>
                {
                    uint current_layout;
                    // Layout values are compared as bit flags, so one shared bit keeps the preset:
                    // 0b0100 & 0b0110 = 4 keeps it, while 0b0100 & 0b0011 = 0 drops it.
                    return supported_layouts.TryGetValue(preset.DisplayMode, out current_layout) && (preset.Layout & current_layout) != 0;
                });
                viewModel.Enter(filtered_presets, App.appController.windowController.temporaryLayoutItem);
            }
            else
            {
                viewModel.Exit();
            }
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.windowController.switchPage(WindowController.WindowType.Hotkey, false);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // The selection is stored before switching, so the next page reads the updated item.
            App.appController.windowController.temporaryLayoutItem = viewModel.SelectedLayout;
            App.appController.windowController.switchPage(WindowController.WindowType.HotkeyMultiWindowLayout, false);
        }
    }
}
