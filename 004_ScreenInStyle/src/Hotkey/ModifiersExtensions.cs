/*
 * Builds display text for a set of modifier flags, always in the order Ctrl, Option (for Alt),
 * Shift, Cmd (for Win), joined by " + ". For example, Ctrl with Shift gives "Ctrl + Shift".
 */
namespace ScreenInStyle.Hotkey;

public static class ModifiersExtensions
{
	public static string ToDisplayString(this Modifiers modifiers)
	{
		List<string> list = new();
		if (modifiers.HasFlag(Modifiers.Ctrl))
		{
			list.Add("Ctrl");
		}

		if (modifiers.HasFlag(Modifiers.Alt))
		{
			list.Add("Option");
		}

		if (modifiers.HasFlag(Modifiers.Shift))
		{
			list.Add("Shift");
		}

		if (modifiers.HasFlag(Modifiers.Win))
		{
			list.Add("Cmd");
		}

		return string.Join(" + ", list);
	}
}
