/*
 * Binds a hotkey to an action and a target monitor. HotkeyService finds bindings by equal Hotkey
 * and keys them by Target; both interface members use custom JSON converters.
 */
using Newtonsoft.Json;
using ScreenInStyle.AppSettings.Converters;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.Hotkey.Setting;

public record HotkeySetting(Hotkey Hotkey, [property: JsonConverter(typeof(HotkeyActionConverter))] IHotkeyAction Action, [property: JsonConverter(typeof(SingleTypeInterfaceConverter<IMonitor, MonitorIdentifier>))] IMonitor Target);
