using ScreenInStyle.Hotkey.Layout;
using ScreenInStyle.Slicer.Layout;

namespace ScreenInStyle.AppSettings.Capability
{
	/// <summary>
	/// アプリケーションの機能サービス (Capabilities/app.json)
	/// </summary>
	public interface IAppCapabilityService
	{
		IDictionary<uint, string> AllColorModes { get; }

		IEnumerable<ILayout> SlicerLayoutCandidates { get; }

		IEnumerable<Hotkey.Hotkey> HotkeyCandidates { get; }

		IEnumerable<IPbyPPinPLayout> PbyPPinPLayouts { get; }

		string SisInformationUrl { get; }
	}
}
