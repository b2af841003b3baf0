/*
 * Holds the state of one layout slot for a MAUI binding: a port choice, a USB toggle, a sound
 * toggle and a position rectangle. Setters raise property-changed for bindings, and raise the
 * item's own events for listeners. The Set methods change the toggles without the one-way rule and
 * without those events. Each port selection is stored as the previous one before
 * SelectedPortChagned fires.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ScreenInStyle.UI.Contents.Hotkeys.LayoutPages
{

    /// <summary>
    /// Being a record, two items with equal Id and Name are equal, so picking an equal port does
    /// not count as a change of SelectedValue.
    /// </summary>
    public record PortItem(uint Id, string Name);

    public partial class LayoutSettingItem : ObservableObject
    {
        [ObservableProperty]
        private PortItem selectedValue;

        public event EventHandler<PortItem>? SelectedPortChagned;
        public event EventHandler<bool>? UsbCheckedChanged;
        public event EventHandler<bool>? SoundCheckedChanged;

        private bool IsUsbChecked_;
        public bool IsUsbChecked
        {
            get => IsUsbChecked_;
            set
            {
                // Once true, the toggle cannot be cleared here. The notification without a change
                // makes a two-way binding read true again and reset the control.
                if (IsUsbChecked_ && !value)
                {
                    OnPropertyChanged(nameof(IsUsbChecked));
                    return;
                }

                SetProperty(ref IsUsbChecked_, value, nameof(IsUsbChecked));
                // Fires on every accepted set, even when the value was already the same.
                UsbCheckedChanged?.Invoke(this, value);
            }
        }

        private bool IsSoundChecked_;
        public bool IsSoundChecked
        {
            get => IsSoundChecked_;
            set
            {
                // Same one-way rule as IsUsbChecked: true to false is refused and the bound
                // control is reset.
                if (IsSoundChecked_ && !value)
                {
                    OnPropertyChanged(nameof(IsSoundChecked));
                    return;
                }

                SetProperty(ref IsSoundChecked_, value, nameof(IsSoundChecked));
                SoundCheckedChanged?.Invoke(this, value);
            }
        }

        public bool IsSplitDisplaySettingsUsbWindowSupported { get; private set; }

        public List<PortItem> Ports { get; private set; }

        public bool IsReadonly { get; private set; }

        public PortItem PrevSelectedValue { get; private set; }
        public bool PrevIsUsbChecked { get; private set; }
        public bool PrevIsSoundChecked { get; private set; }

        public Microsoft.Maui.Graphics.Rect Position { get; }

        public LayoutSettingItem(bool is_usb_checked,
            bool is_sound_checked,
            int x_pos, int y_pos,
            List<PortItem> ports,
            PortItem selected_port,
            bool is_read_only,
            bool? Is_split_display_settings_usb_window_supported)
        {
            // These setters run before any handler can subscribe, so no item events fire here.
            IsUsbChecked = is_usb_checked;
            IsSoundChecked = is_sound_checked;
            Ports = ports;
            SelectedValue = selected_port;
            IsReadonly = is_read_only;
            // AutoSize for width and height lets the AbsoluteLayout size the item from its
            // content.
            Position = new Microsoft.Maui.Graphics.Rect(x_pos, y_pos, Microsoft.Maui.Controls.AbsoluteLayout.AutoSize, Microsoft.Maui.Controls.AbsoluteLayout.AutoSize);
            // A null value counts as supported.
            IsSplitDisplaySettingsUsbWindowSupported = Is_split_display_settings_usb_window_supported.GetValueOrDefault(true);
        }

        public LayoutSettingItem(bool is_usb_checked,
            bool is_sound_checked,
            Microsoft.Maui.Graphics.Rect bounds,
            List<PortItem> ports,
            PortItem?      selected_port,
            bool is_read_only,
            bool? Is_split_display_settings_usb_window_supported)
        {
            IsUsbChecked = is_usb_checked;
            IsSoundChecked = is_sound_checked;
            Ports = ports;
            SelectedValue = selected_port;
            IsReadonly = is_read_only;
            Position = new Microsoft.Maui.Graphics.Rect(bounds.X,bounds.Y, bounds.Width, bounds.Height);
            IsSplitDisplaySettingsUsbWindowSupported = Is_split_display_settings_usb_window_supported.GetValueOrDefault(true);
        }


        /// <summary>
        /// Can clear the flag that the property setter refuses to clear, and raises no
        /// UsbCheckedChanged.
        /// </summary>
        public void SetIsUsbChecked(bool new_value)
        {
            if (IsUsbChecked_ == new_value) return;
            IsUsbChecked_ = new_value;
            OnPropertyChanged(nameof(IsUsbChecked));
        }

        public void SetIsSoundChecked(bool new_value)
        {
            if (IsSoundChecked_ == new_value) return;
            IsSoundChecked_ = new_value;
            OnPropertyChanged(nameof(IsSoundChecked));
        }

        /// <summary>
        /// Called by the generated SelectedValue setter only when the value really changes. The
        /// first set in a constructor stores null here.
        /// </summary>
        partial void OnSelectedValueChanged(PortItem? oldValue, PortItem newValue)
        {
            PrevSelectedValue = oldValue;
            SelectedPortChagned?.Invoke(this, newValue);
        }
    }
}
