/*
 * Extension helpers on Keys: they treat keys whose numeric value is 2000 or more as Fn (special)
 * keys and turn letters, digits and the five special keys into display text. For example, Keys.D5
 * becomes "5" and Keys.SpecialVolumeUp becomes "Volume Up".
 */
namespace ScreenInStyle.Hotkey;

public static class KeysExtensions
{
	/// <summary>
	/// FnキーのHotkeyか判定する
	/// </summary>
	/// <param name="key">キー</param>
	public static bool IsSpecialKey(this Keys key) => (ushort)key >= 2000;

	/// <summary>
	/// キーを表示用文字列に変換する
	/// </summary>
	/// <param name="key">キー</param>
	/// <returns>表示用文字列</returns>
	/// <exception cref="ArgumentException">無効なキー</exception>
	public static string ToDisplayString(this Keys key)
	{
		// Any key not listed here throws ArgumentException whose message is "key", so callers must
		// pass only these letters, digits or special keys.
		string display_element = key switch
		{
			Keys.A => "A",
			Keys.B => "B",
			Keys.C => "C",
			Keys.D => "D",
			Keys.E => "E",
			Keys.F => "F",
			Keys.G => "G",
			Keys.H => "H",
			Keys.I => "I",
			Keys.J => "J",
			Keys.K => "K",
			Keys.L => "L",
			Keys.M => "M",
			Keys.N => "N",
			Keys.O => "O",
			Keys.P => "P",
			Keys.Q => "Q",
			Keys.R => "R",
			Keys.S => "S",
			Keys.T => "T",
			Keys.U => "U",
			Keys.V => "V",
			Keys.W => "W",
			Keys.X => "X",
			Keys.Y => "Y",
			Keys.Z => "Z",
			Keys.D0 => "0",
			Keys.D1 => "1",
			Keys.D2 => "2",
			Keys.D3 => "3",
			Keys.D4 => "4",
			Keys.D5 => "5",
			Keys.D6 => "6",
			Keys.D7 => "7",
			Keys.D8 => "8",
			Keys.D9 => "9",
			Keys.SpecialVolumeMute => "Mute",
			Keys.SpecialVolumeUp => "Volume Up",
			Keys.SpecialVolumeDown => "Volume Down",
			Keys.SpecialBrightnessUp => "Brightness Up",
			Keys.SpecialBrightnessDown => "Brightness Down",
			_ => throw new ArgumentException("key")
		};
		// The interpolation returns the same text as display_element.
		return $"{display_element}";
	}
}
