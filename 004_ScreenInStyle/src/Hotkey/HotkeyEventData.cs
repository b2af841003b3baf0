/*
 * Wraps the registered hotkey that was pressed; a handler calls InterceptEvent to set Intercept,
 * and nothing here clears it again.
 */
namespace ScreenInStyle.Hotkey;

public class HotkeyEventData
{
	public RegisteredHotkey RegisteredHotkey { get; }

	public bool Intercept { get; private set; }

	public HotkeyEventData(RegisteredHotkey hotkey)
	{
		RegisteredHotkey = hotkey;
	}
	
	public void InterceptEvent()
	{
		Intercept = true;
	}
}
