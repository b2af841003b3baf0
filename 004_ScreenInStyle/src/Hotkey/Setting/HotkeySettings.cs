/*
 * JSON-backed hotkey configuration: a master Enabled switch, the list of hotkey bindings, and
 * separate switches for the Fn brightness and volume keys, all off or empty by default. Changing a
 * property does not raise SettingChanged; only NotifyChange does, and with no subscribers it does
 * nothing. ToString gives the JSON form of the settings.
 */
using Newtonsoft.Json;

namespace ScreenInStyle.Hotkey.Setting;

public class SpecialHotkeySettings
{
	[JsonProperty("BrightnessAdjustmentEnabled")]
	public bool BrightnessAdjustmentEnabled { get; set; } = false;

	[JsonProperty("VolumeAdjustmentEnabled")]
	public bool VolumeAdjustmentEnabled { get; set; } = false;
}

public class HotkeySettings : AppSettings.IObservableSetting
{
	public event EventHandler? SettingChanged;

	[JsonProperty("Enabled")]
	public bool Enabled { get; set; } = false;

	[JsonProperty("Hotkeys")]
	public List<HotkeySetting> Hotkeys { get; init; } = new();

	[JsonProperty("SpecialHotkeys")]
	public SpecialHotkeySettings SpecialHotkeys { get; init; } = new();
	
	public void NotifyChange() => SettingChanged?.Invoke(this, EventArgs.Empty);

	public override string ToString() => JsonConvert.SerializeObject(this);
}
