/*
 * A wait time stored in JSON as milliseconds, 600 by default, read through Duration as a TimeSpan
 * that is not serialized.
 */
using Newtonsoft.Json;

namespace ScreenInStyle.Hotkey.Setting;

public class HotkeyDelay
{
	[JsonIgnore]
	public TimeSpan Duration => TimeSpan.FromMilliseconds(WaitTime);

	public int WaitTime { get; set; } = 600;
}
