namespace ScreenInStyle.MonitorManagement
{
	/// <summary>
	/// MonitorStateObserver が監視するモニターの状態
	/// </summary>
	public enum ObserveStates
	{
		Power,
		FineContrast,
		Brightness,
		Contrast,
		ColorTemperature,
		Gamma,
	}
}
