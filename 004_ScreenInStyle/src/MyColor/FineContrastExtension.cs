/*
 * Lets a FineContrast value be tested against several candidates in one call.
 */
using static ZenlaLio.Emc;
using System.Linq;

namespace ScreenInStyle.MyColor;

internal static class FineContrastExtension
{
	public static bool AnyOf(this FineContrast fc, params FineContrast[] list)
	{
		return list.Any(x => x == fc);
	}
}
