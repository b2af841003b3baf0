namespace ScreenInStyle.MonitorManagement
{
	/// <summary>
	/// モニターの状態変化。
	/// </summary>
	/// <param name="State">状態の種類。</param>
	/// <param name="Monitor">変化が発生したモニター。</param>
	/// <param name="NewValue">状態の値。</param>
	public record ChangedState(
		ObserveStates State,
		IMonitor Monitor,
		object NewValue);
}
