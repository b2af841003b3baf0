/*
 * Maps power delivery types to brightness-curve keys; any value other than High gives "normal".
 */
using ScreenInStyle.AppSettings.Capability;

namespace ScreenInStyle.MonitorManagement
{
	public static class USBPowerDeliveryTypeExtension
	{
		/// <summary>
		/// 標準名を取得する
		/// </summary>
		public static string GetKeyString(this USBPowerDeliveryType type)
		{
			return type switch
			{
				USBPowerDeliveryType.Normal => "normal",
				USBPowerDeliveryType.High => "high",
				_ => "normal",
			};
		}
	}
}
