/*
 * Provides fixed sets of state kinds to observe: every ObserveStates value, and the color-related
 * subset.
 */
using System.Collections.Generic;

namespace ScreenInStyle.MonitorManagement
{
	public static class ObserveStateSet
	{
		public static IEnumerable<ObserveStates> All => System.Enum.GetValues<ObserveStates>();
		public static IEnumerable<ObserveStates> Colors =>
		[
			ObserveStates.FineContrast,
			ObserveStates.Brightness,
			ObserveStates.Contrast,
			ObserveStates.ColorTemperature,
			ObserveStates.Gamma,
		];
	}
}
