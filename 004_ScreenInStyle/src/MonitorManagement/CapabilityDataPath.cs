namespace ScreenInStyle.MonitorManagement
{
	/// <summary>
	/// モニター機能情報のパス
	/// </summary>
	internal record CapabilityDataPath(
		/// <summary>
		/// 機能情報の組み込みファイル名
		/// </summary>
		string BuiltinMonitorCapabilityResourceName,

		/// <summary>
		/// 収集した機能情報のパス
		/// </summary>
		string CollectedMonitorCapabilityDataPath
	);
}
