/*
 * Holds one monitor's capability data and finds its brightness table through the key string of a
 * USB power delivery type.
 */
using ScreenInStyle.AppSettings.Capability;

namespace ScreenInStyle.MonitorManagement
{
	/// <summary>
	/// モニタの機能情報
	/// </summary>
	public record MonitorCapability(
		string Product,
		Dictionary<string, double> MaxLuminanceDuty,
		MeasureType MeasureType,
		Dictionary<string, Dictionary<uint, double>> BrightnessCurve,
		Dictionary<uint, string> InputPorts,
		Dictionary<uint, string> InputPortScreens)
	{
		/// <summary>
		/// 指定されたUSB PD種別での輝度値テーブルを取得する
		/// </summary>
		/// <param name="type">USB PD種別</param>
		/// <returns>輝度テーブル。存在しない場合はnulllを返却</returns>
		public Dictionary<uint, double>? GetBrightnessTable(USBPowerDeliveryType type)
		{
			var key = type.GetKeyString();
			if (!BrightnessCurve.ContainsKey(key))
			{
				// An absent key yields null rather than an exception, so callers must handle
				// monitors whose curve lacks this power type.
				return null;
			}
			return BrightnessCurve[key];
		}
	}
}
