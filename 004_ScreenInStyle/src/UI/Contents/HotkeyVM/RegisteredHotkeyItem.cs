using CommunityToolkit.Mvvm.ComponentModel;
using ScreenInStyle.Common;
using ScreenInStyle.Hotkey;
using ScreenInStyle.Hotkey.Setting;
using ScreenInStyle.Resources.Strings;
using static ZenlaLio.Emc;
using System.Diagnostics.CodeAnalysis;

namespace ScreenInStyle.UI.Contents.HotkeyVM
{
    public partial class RegisteredHotkeyItem : ObservableObject
    {
        /// <summary>
        /// Replacing HotkeySetting also raises change notifications for every derived display
        /// property, so bound views refresh.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(Hotkey)), NotifyPropertyChangedFor(nameof(Monitor)), NotifyPropertyChangedFor(nameof(Detail)), NotifyPropertyChangedFor(nameof(IsMultiLayoutHotkey))]
        public HotkeySetting hotkeySetting;

        public string Hotkey => HotkeySetting.Hotkey.ToString();

        public string Monitor
        {
            get
            {
                // A serial of "any", in any letter case, marks a setting that targets all monitors
                // of the product, shown like MonitorItem's grouped text.
                if (HotkeySetting.Target.Serial.ToLower() == "any")
                    return string.Format(AppStrings.allSerialNumberProductName, HotkeySetting.Target.DisplayProduct);
                return HotkeySetting.Target.DisplayProduct + " (" + HotkeySetting.Target.Serial + ")";
            }
        }

        public string Detail
        {
            get
            {
                switch (HotkeySetting.Action)
                {
                    case HotkeyActionInputPort action:
                        // The screen name is added only when InputPortScreen is an EVActiveWindow;
                        // a null value falls to the port-only text.
                        if (action.InputPortScreen is EVActiveWindow window)
                        {
                            return string.Format(AppStrings.hotkeyDetailInputPortWithScreen, GetPortName(action.Port), GetPortScreenName(window));
                        }
                        else
                        {
                            return string.Format(AppStrings.hotkeyDetailInputPort, GetPortName(action.Port));
                        }

                    case HotkeyActionColorMode action:
                        return string.Format(AppStrings.hotkeyDetailColorMode, GetColorModeName(action.Mode));

                    case HotkeyActionMultiWindowLayout:
                        return AppStrings.hotkeyDetailPbyPPinP;

                    // Action types without a case show an empty detail.
                    default:
                        return "";
                }
            }
        }

        public bool IsMultiLayoutHotkey => HotkeySetting.Action is HotkeyActionMultiWindowLayout;

        public RegisteredHotkeyItem(HotkeySetting hotkey_setting,
                                    List<PortItem> port_names,
                                    List<PortScreenItem> port_screen_names,
                                    IDictionary<uint, string> color_mode_names)
        {
            HotkeySetting = hotkey_setting;
            port_names_ = port_names;
            port_screen_names_ = port_screen_names;
            color_mode_names_ = color_mode_names;
        }

        private readonly List<PortItem> port_names_;
        private readonly List<PortScreenItem> port_screen_names_;
        private readonly IDictionary<uint, string> color_mode_names_;

        /// <summary>
        /// If the list is null or has no entry for the value, the enum's own name is shown instead.
        /// </summary>
        private string GetPortName(UsbCommandInputPort port)
        {
            return port_names_?.FirstOrDefault(x => x.Value == (uint)port)?.Name ?? port.ToString();
        }

        private string GetPortScreenName(EVActiveWindow window)
        {
            return port_screen_names_?.FirstOrDefault(x => x.Value == (uint)window)?.Name ?? window.ToString();
        }
        private string GetColorModeName(FineContrast mode)
        {
            // Modes with no name in the map fall back to the enum's name.
            return color_mode_names_.GetValueOrDefault((uint)mode) ?? mode.ToString();
        }
    }
}
