/*
 * Captures a monitor's current colour state as an immutable record. CreateFrom reads the
 * FineContrast mode first, and the mode's capability checks decide which values are recorded.
 * Values the mode does not expose stay null. Target candelas are then derived from whichever
 * brightness source was recorded.
 */
using ZenlaLio;
using static ZenlaLio.Emc;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.MonitorManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScreenInStyle.MyColor;

public record MyColorConfiguration(
	string Product,
	string Serial,
	FineContrast? ColorMode,
	uint? Brightness,
	uint? MaxBrightness,
	double? Contrast,
	uint? ColorTemperature,
	double? Gamma,
	AutoEcoViewSettings? AutoEcoViewSetting,
	Gain Gain,
	uint? GainMax,
	TargetCandelas? TargetCandela,
	FactoryPanelLuminance? PanelLuminance,
	USBPowerDeliveryType PowerDeliveryType
)
{
	public static MyColorConfiguration CreateFrom(IEvsatorMonitor monitor)
	{
		var product = monitor.Product;
		var serial = monitor.Serial;

		var colorMode = monitor.FineContrast;

		uint? brightness = null;
		// Brightness is recorded only when the mode offers Auto EcoView and Auto EcoView reads as
		// off. Otherwise it stays null.
		if (!monitor.AutoEcoView.AsBool() && colorMode.IsAutoEcoViewAvailable())
		{
			brightness = monitor.Brightness;
		}

		double? contrast = null;
		if (colorMode.IsContrastAdjustable())
		{
			// Keeps two decimals by truncating rather than rounding. For example, 0.4567 becomes
			// 45.67, is floored to 45, and ends as 0.45.
			contrast = (double)Math.Floor((decimal)(monitor.ContrastPercentage * 100)) / 100.0;
		}

		uint? colorTemperature = null;
		if (colorMode.IsColorTemperatureAdjustable())
		{
			colorTemperature = monitor.ColorTemperature;
		}

		double? gamma = null;
		if (colorMode.IsGammaAdjustable())
		{
			gamma = monitor.Gamma;
		}

		AutoEcoViewSettings? autoEcoViewSettings = null;
		if (colorMode.IsAutoEcoViewAvailable())
		{
			autoEcoViewSettings = new AutoEcoViewSettings(monitor.AutoEcoView, monitor.AutoEcoViewSettings);
		}

		var gain = monitor.Gain;

		TargetCandelas? targetCandelas = null;
		// Manual brightness takes priority. Only a version-2 Auto EcoView detail supplies bright
		// and dark points, so any other detail type leaves the target null.
		if (brightness is not null)
		{
			targetCandelas = TargetCandelas.FromBrightness(BrightnessAdjuster.CalcMonitorCandela(brightness.Value, monitor));
		}
		else if (autoEcoViewSettings is not null)
		{
			if (autoEcoViewSettings.DetailSettings is AutoEcoViewDetailVer2 autoEcoViewSettingsVer2)
			{
				var bright = BrightnessAdjuster.CalcMonitorCandela(autoEcoViewSettingsVer2.BrightPointBrightness, monitor);
				var dark = BrightnessAdjuster.CalcMonitorCandela(autoEcoViewSettingsVer2.DarkPointBrightness, monitor);
				targetCandelas = TargetCandelas.FromAEVv2Settings(bright, dark);
			}
		}

		// A missing PowerDeliveryType becomes the enum's default value.
		return new(
			product,
			serial,
			colorMode,
			brightness,
			monitor.BrightnessRange.Max,
			contrast,
			colorTemperature,
			gamma,
			autoEcoViewSettings,
			gain,
			(uint)monitor.GainRange.Max,
			targetCandelas,
			monitor.FactoryPanelLuminance,
			monitor.PowerDeliveryType.GetValueOrDefault()
		);
	}
}
