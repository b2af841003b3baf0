using Newtonsoft.Json;
using ScreenInStyle.Common;
using ScreenInStyle.Hotkey;
using ScreenInStyle.Hotkey.Layout;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Slicer.Layout;

namespace ScreenInStyle.AppSettings.Capability
{
	/// <summary>
	/// アプリケーションの機能サービス
	/// </summary>
	internal class AppCapabilityService : IAppCapabilityService
	{
		/// <summary>
		/// 全ての入出力エンコーディングリスト
		/// </summary>
		public IDictionary<uint, string> AllColorModes
			=> AppCapability_.Value.AllColorModes;

		/// <summary>
		/// スライサーのレイアウト候補
		/// </summary>
		public IEnumerable<ILayout> SlicerLayoutCandidates
			=> AppCapability_.Value.SlicerLayoutCandidates;

		/// <summary>
		/// ホットキーの候補
		/// </summary>
		public IEnumerable<Hotkey.Hotkey> HotkeyCandidates
			=> AppCapability_.Value.HotkeyCandidates;

		/// <summary>
		/// PbyPPinPのレイアウト候補
		/// </summary>
		public IEnumerable<IPbyPPinPLayout> PbyPPinPLayouts
			=> AppCapability_.Value.PbyPPinPLayouts;

		/// <summary>
		/// SISに関する情報のURI
		/// </summary>
		public string SisInformationUrl
			=> AppCapability_.Value.SisInformationUrl;

		/// <summary>
		/// アプリケーションの機能情報
		/// </summary>
		private AtomicLazy<AppCapability> AppCapability_ = new(() => AppCapabilityLoader.Load());
	}
}
