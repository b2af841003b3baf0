using Newtonsoft.Json;
using ScreenInStyle.Slicer.Layout;

namespace ScreenInStyle.Hotkey.Layout;

/// <summary>
/// PbyPinPレイアウト設定のインターフェイスです。
/// </summary>
/// <remarks>
/// JSONフィールド名を指定しています。
/// </remarks>
public interface IPbyPPinPLayout : ILayout
{
    /// <summary>
    /// スライスゾーンへの割り当てグループの指定列を取得します。
    /// </summary>
    [JsonProperty(PropertyName = "group")]
    public Dictionary<string, string> Groups { get; }

    /// <summary>
    /// アプリケーションの配置方法を調整する場合の表示モード指定値を取得します。 
    /// </summary>
    [JsonProperty(PropertyName = "displayMode")]
    public uint DisplayMode { get; }

    /// <summary>
    /// アプリケーションを配置するゾーンを指定するための値を取得します。 
    /// </summary>
    [JsonProperty(PropertyName = "layout")]
    public uint Layout { get; }

    /// <summary>
    /// 指定されたカルチャ情報に対応するグループの名前を取得します。
    /// </summary>
    /// <param name="culture">カルチャ情報</param>
    /// <returns>一致するグループ名</returns>
    string GroupFor(System.Globalization.CultureInfo culture);
}
