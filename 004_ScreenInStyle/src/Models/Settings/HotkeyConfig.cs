using System.Collections.Generic;
using System.Linq;

namespace ScreenInStyle.Models.Settings {
    public class HotkeyConfig {
        public bool hotkeyEnabled { get; set; }
        public List<HotkeyAction> hotkeyActions { get; set; }

        public HotkeyConfig() {
            this.init();
        }

        public HotkeyConfig(HotkeyConfig setting) {
            this.init(setting);
        }

        public void init() {
            this.hotkeyEnabled = false;
            this.hotkeyActions = new List<HotkeyAction>();
        }

        public void init(HotkeyConfig setting) {
            this.hotkeyEnabled = setting.hotkeyEnabled;
            this.hotkeyActions = new List<HotkeyAction>(setting.hotkeyActions);
        }

        public HotkeyConfig getCopy() {
            return new HotkeyConfig(this);
        }

        /// <summary>
        /// Input-port and multi-window layout switches need the monitors' compatibility mode.
        /// </summary>
        public bool IsUseCompatibilityMode() {
            return this.hotkeyActions.Any(action => action.actionType == HotkeyAction.ActionType.InputPortSwitch
                || action.actionType == HotkeyAction.ActionType.MultiWindowLayoutSwitch);
        }
    }
}
