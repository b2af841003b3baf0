/*
 * Extends Hotkey into a stored action that switches a monitor's input port, colour mode or
 * multi-window layout. Each of the three factory methods copies the key binding from a Hotkey and
 * records the monitor's simplified product name and its serial, or "any" for every unit of that
 * model. Each then fills only its own action fields and leaves the rest null. Properties without
 * [JsonIgnore] are what Newtonsoft.Json saves. The [JsonIgnore] ones, which are display texts,
 * flags and the editable Port list, are not saved and come back null or false after a load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using ScreenInStyleCommon.Resources.Strings;
using ScreenInStyle.Views.Common;
using ScreenInStyle.Models.PbyPPinP;

namespace ScreenInStyle.Models
{
    public class HotkeyAction : Hotkey
    {
        /// <summary>
        /// actionType selects which group of nullable fields is meaningful; the factories leave the
        /// other groups null.
        /// </summary>
        public enum ActionType
        {
            InputPortSwitch,
            ColorModeSwitch,
            MultiWindowLayoutSwitch,
        }
        /// <summary>
        /// Port is one bindable row for a port in a multi-window layout: a chosen name from Items,
        /// USB and sound check states, a read-only flag and an xpos/ypos position.
        /// </summary>
        public class Port : BindableBase
        {
            public Port(
                string name,
                int xpos,
                int ypos,
                bool readOnly,
                bool isUsbChecked,
                bool isSoundChecked,
                List<string> list,
                bool? isSplitDisplaySettingsUsbWindowSupported
               )
            {
                this.name = name;
                this.xpos = xpos;
                this.ypos = ypos;
                this.Items = list;
                // SelectedValue starts equal to name, so the current choice and the identifying
                // name differ only after the selection is changed.
                this.SelectedValue = name;
                this.ReadOnly = readOnly;
                this.IsUsbChecked = isUsbChecked;
                this.IsSoundChecked = isSoundChecked;
                // The prev* values are plain auto-properties filled from the same arguments, so
                // they keep the starting values until something assigns them directly.
                this.prevSelectedValue = name;
                this.prevIsUsbChecked = isUsbChecked;
                this.prevIsSoundChecked = isSoundChecked;
                // A null support flag is taken as supported, so this stores true unless false was
                // passed.
                this.isSplitDisplaySettingsUsbWindowSupported = isSplitDisplaySettingsUsbWindowSupported ?? true;
            }
            public List<string> Items { get; set; }
            private string _SelectedValue;
            public string SelectedValue
            {
                get { return _SelectedValue; }
                set { this.SetProperty(ref _SelectedValue, value); }
            }

            private bool _IsUsbChecked;
            public bool IsUsbChecked
            {
                get { return _IsUsbChecked; }
                set { this.SetProperty(ref _IsUsbChecked, value); }
            }

            private bool _IsSoundChecked;
            public bool IsSoundChecked
            {
                get { return _IsSoundChecked; }
                set { this.SetProperty(ref _IsSoundChecked, value); }
            }

            private bool _ReadOnly;
            public bool ReadOnly
            {
                get { return _ReadOnly; }
                set { this.SetProperty(ref _ReadOnly, value); }
            }

            // prev
            public string prevSelectedValue { get; set; }
            public bool prevIsUsbChecked { get; set; }
            public bool prevIsSoundChecked { get; set; }

            /// <summary>
            /// This property is non-nullable, unlike the constructor argument; the null-to-true
            /// rule applies only at construction.
            /// </summary>
            public bool isSplitDisplaySettingsUsbWindowSupported { get; set; }

            public string name { get; set; }

            private int _xpos;
            public int xpos
            {
                get { return _xpos; }
                set { this.SetProperty(ref _xpos, value); }
            }

            private int _ypos;
            public int ypos
            {
                get { return _ypos; }
                set { this.SetProperty(ref _ypos, value); }
            }
        }

        /// <summary>
        /// Reads monitor.simplifiedProduct, and monitor.serial unless isAny, so monitor must not be
        /// null. inputPort and inputPortScreen are stored exactly as given, nulls included.
        /// </summary>
        public static HotkeyAction getInputPortSwitchAction(Hotkey hotkey, Monitor monitor, uint? inputPort, uint? inputPortScreen, bool isAny = false)
        {
            var hotkeyAction = new HotkeyAction()
            {
                actionType = ActionType.InputPortSwitch,
                modifierKey = hotkey.modifierKey,
                keyCode = hotkey.keyCode,
                hotkeyText = hotkey.hotkeyText,
                model = monitor.simplifiedProduct,
                serial = isAny
                    ? "any"
                    : monitor.serial,
                inputPort = inputPort,
                inputPortScreen = inputPortScreen
            };

            return hotkeyAction;
        }

        /// <summary>
        /// Works like the input-port factory, but colorMode is the only action-specific field it
        /// sets, stored as passed.
        /// </summary>
        public static HotkeyAction getColorModeSwitchAction(Hotkey hotkey, Monitor monitor, uint? colorMode, bool isAny = false)
        {
            var action = new HotkeyAction()
            {
                actionType = ActionType.ColorModeSwitch,
                modifierKey = hotkey.modifierKey,
                keyCode = hotkey.keyCode,
                hotkeyText = hotkey.hotkeyText,
                model = monitor.simplifiedProduct,
                serial = isAny
                    ? "any"
                    : monitor.serial,
                colorMode = colorMode,
            };

            return action;
        }

        /// <summary>
        /// Every layout argument defaults to null, so a caller passes only the values its display
        /// mode needs. The ports list is stored as the same reference, not copied. layoutId and
        /// isSplitDisplaySettingsUsbWindowSupported are left unset.
        /// </summary>
        public static HotkeyAction getMultiWindowLayoutSwitchAction(Hotkey hotkey, Monitor monitor, uint? displayMode = null, uint? layout = null, uint? usbSelection = null, uint? soundSelection = null,
                                                                    uint? pinpWindowPos = null, uint? pinpWindowSize = null, IReadOnlyList<uint> ports = null, bool isAny = false)
        {
           var action = new HotkeyAction()
            {
                actionType = ActionType.MultiWindowLayoutSwitch,
                modifierKey = hotkey.modifierKey,
                keyCode = hotkey.keyCode,
                hotkeyText =  hotkey.hotkeyText,
                model = monitor.simplifiedProduct,
                serial = isAny
                    ? "any"
                    : monitor.serial,
                displayMode =  displayMode,
                layout = layout,
                usbSelection = usbSelection,
                soundSelection = soundSelection,
                pinpWindowPos = pinpWindowPos,
                pinpWindowSize = pinpWindowSize,
                multiWindowPorts = ports,
            };

            return action;
        }

        private string _model;
        public string model { get { return _model; } set { _model = value; } }
        private string _serial;
        public string serial { get { return _serial; } set { _serial = value; } }

        /// <summary>
        /// Computed on each read and kept out of the JSON.
        /// </summary>
        [JsonIgnore]
        public string formattedName
        {
            get
            {
                // For an "any" serial, the model name is formatted into the
                // allSerialNumberProductName resource string; otherwise Monitor.getFormattedName
                // combines serial and model.
                if (IsAnySerial)
                {
                    return string.Format(AppStrings.allSerialNumberProductName, _model);
                }
                else
                {
                    return Monitor.getFormattedName(_serial, _model);
                }
            }
        }

        private ActionType _actionType;
        public ActionType actionType { get { return _actionType; } set { _actionType = value; } }

        /// <summary>
        /// inputPort and inputPortScreen are saved, while their display texts below are
        /// [JsonIgnore] and must be set again after loading before they show anything.
        /// </summary>
        private uint? _inputPort;
        public uint? inputPort { get { return _inputPort; } set { _inputPort = value; } }
        private string _inputPortText;
        [JsonIgnore]
        public string inputPortText { get { return _inputPortText; } set { _inputPortText = value; } }
        private uint? _inputPortScreen;
        public uint? inputPortScreen { get { return _inputPortScreen; } set { _inputPortScreen = value; } }
        private string _inputPortScreenText;
        [JsonIgnore]
        public string inputPortScreenText { get { return _inputPortScreenText; } set { _inputPortScreenText = value; } }

        /// <summary>
        /// colorMode is saved as a raw number; its text twin is not saved.
        /// </summary>
        private uint? _colorMode;
        public uint? colorMode { get { return _colorMode; } set { _colorMode = value; } }
        private string _colorModeText;
        [JsonIgnore]
        public string colorModeText { get { return _colorModeText; } set { _colorModeText = value; } }

        /// <summary>
        /// layoutId is persisted, but none of the factories here assigns it, so it stays null
        /// unless set elsewhere.
        /// </summary>
        private string _layoutId;
        public string layoutId { get { return _layoutId; } set { _layoutId = value; } }
        private uint? _displayMode;
        public uint? displayMode { get { return _displayMode; } set { _displayMode = value; } }
        private uint? _layout;
        public uint? layout { get { return _layout; } set { _layout = value; } }
        private uint? _usbSelection;
        public uint? usbSelection { get { return _usbSelection; } set { _usbSelection = value; } }
        private uint? _soundSelection;
        public uint? soundSelection { get { return _soundSelection; } set { _soundSelection = value; } }
        private uint? _pinpWindowPos;
        public uint? pinpWindowPos { get{ return _pinpWindowPos; } set { _pinpWindowPos = value; } }
        private uint? _pinpWindowSize;
        public uint? pinpWindowSize { get{ return _pinpWindowSize;} set { _pinpWindowSize = value; } }

        /// <summary>
        /// This is the saved form of the multi-window port choice; the ports collection further
        /// down is only for display and editing.
        /// </summary>
        private IReadOnlyList<uint> _multiWindowPorts;
        public IReadOnlyList<uint> multiWindowPorts { get { return _multiWindowPorts; } set { _multiWindowPorts = value; } }

        /// <summary>
        /// A persisted nullable flag; Port's constructor maps a null value of this kind to true.
        /// </summary>
        private bool? _isSplitDisplaySettingsUsbWindowSupported;
        public bool? isSplitDisplaySettingsUsbWindowSupported { get { return _isSplitDisplaySettingsUsbWindowSupported; } set { _isSplitDisplaySettingsUsbWindowSupported = value; } }


        /// <summary>
        /// detailSettingText, displayIcon and isPinP use fields declared near the end of the class;
        /// C# allows fields to be declared after their use.
        /// </summary>
        [JsonIgnore]
        public string detailSettingText { get { return _detailSettingText; } set { _detailSettingText = value; } }

        [JsonIgnore]
        public bool displayIcon { get { return _displayIcon; } set { _displayIcon = value; } }


        [JsonIgnore]
        public bool isPinP { get { return _isPinP; } set { _isPinP = value; } }
        private string  _smallWindowSizeText;
        [JsonIgnore]
        public string smallWindowSizeText { get { return _smallWindowSizeText; } set { _smallWindowSizeText = value; } }
        /// <summary>
        /// layoutPattern and smallWindowSizeText are view data only and are not written to JSON.
        /// </summary>
        private PbyPPinPLayout  _layoutPattern;
        [JsonIgnore]
        public PbyPPinPLayout layoutPattern { get { return _layoutPattern; } set { _layoutPattern = value; } }

        private ObservableCollection<Port> _ports;
        /// <summary>
        /// An ObservableCollection of bindable Port rows. It is not serialized, so it is null after
        /// loading until assigned.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<Port> ports { get { return _ports; } set { _ports = value; } }


        private string _detailSettingText;
        private bool _displayIcon;
        private bool _isPinP;

        /// <summary>
        /// The comparison ignores case, so "ANY" also matches. A null serial throws
        /// NullReferenceException, which means serial must be set before IsAnySerial or
        /// formattedName is read.
        /// </summary>
        [JsonIgnore]
        public bool IsAnySerial => serial.Equals("any", StringComparison.OrdinalIgnoreCase);
    }
}
