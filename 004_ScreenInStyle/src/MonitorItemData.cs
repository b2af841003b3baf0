/*
 * Wraps one monitor, or a group of monitors that share a product, as a list item whose ToString
 * gives its display name; a group uses the serial "any".
 */
using ScreenInStyle.Models;
using System.Collections.Generic;
using System.Linq;

namespace ScreenInStyle
{
	internal class MonitorItemData
	{
		public List<Monitor> Monitors { get; }

		public Monitor Monitor
		{
			// Null when Monitors is empty; for a group, only the first entry.
			get => Monitors.FirstOrDefault();
		}

		public string Product { get; }

		public string Serial { get; }

		public string DisplayName { get; }

		public MonitorItemData(Monitor monitor)
		{
			Monitors = [monitor];

			Product = monitor.product;
			Serial = monitor.serial;
			DisplayName = monitor.formattedName;
		}

		public MonitorItemData(IEnumerable<Monitor> monitors)
		{
			// Empty input gives a count of zero and also throws, so First below always finds an
			// element.
			if (
				monitors.Select(x => x.product).Distinct().Count() !=
				1
			) {
				throw new System.ArgumentException("All monitors must have the same product.");
			}

			Monitors = [.. monitors];

			Product = monitors.FirstOrDefault().product;
			Serial = "any";
			DisplayName = string.Format(
				ScreenInStyleCommon.Resources.Strings.AppStrings.allSerialNumberProductName,
				monitors.First().product
			);
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
