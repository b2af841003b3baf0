using Newtonsoft.Json;
using ScreenInStyle.Hotkey;
using ScreenInStyle.Hotkey.Layout;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Slicer.Layout;

namespace ScreenInStyle.AppSettings.Capability
{
	/// <summary>
	/// アプリケーションの機能情報
	/// </summary>
	internal record AppCapability(
		[property: JsonProperty(PropertyName = "all_color_modes")]
		IDictionary<uint, string> AllColorModes,

		[property: JsonProperty(PropertyName = "layout_candidates", ItemConverterType = typeof(LayoutConverter))]
		IEnumerable<ILayout> SlicerLayoutCandidates,

		[property: JsonProperty(PropertyName = "hotkey_candidates")]
		IEnumerable<Hotkey.Hotkey> HotkeyCandidates,

		[property: JsonProperty(PropertyName = "pbyppinp_layout_candidates", ItemConverterType= typeof(PbyPPinPLayoutConverter))]
		IEnumerable<IPbyPPinPLayout> PbyPPinPLayouts,

		[property: JsonProperty(PropertyName = "sis_information_url")]
		string SisInformationUrl
	);
}
