using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;

namespace ScreenInStyleCommon.MonitorManagement;

/// <summary>
/// モニターを識別するためのクラスです。Serialは一意の値でなければならない
/// </summary>
/// <param name="serial">モニターの製造番号</param>
/// <param name="product">モニターの製品名</param>
[method: JsonConstructor]
public class MonitorIdentifier(string serial, string product) : IMonitor
{
    /// <summary>
    /// モニターの製造番号です。
    /// </summary>
    public string Serial { get; } = serial;

    /// <summary>
    /// モニターの製品名です。
    /// このプロパティはハイフンや全角ハイフンを含むフル名が格納されています。
    /// 表示用としては適していない場合があります。
    /// 表示用として使用する場合は <see cref="DisplayProduct"/> を使用してください。
    /// </summary>
    public string Product { get; } = product;

    /// <summary>
    /// <see cref="Product"/>からハイフン以下を取り除いた文字列の表示用プロパティです。
    /// <see cref="Product"/>がハイフンを含まない場合は、<see cref="Product"/>と同じ値が使用されます。
    /// </summary>
    [JsonIgnore]
    public string DisplayProduct { get; } = product.Split('-').FirstOrDefault() ?? product;
    /// <summary>
    /// Example: product "ABC-1" with serial "123" gives "ABC-1 (123)", using the full product name
    /// rather than DisplayProduct.
    /// </summary>
    [JsonIgnore]
    public string IdentifiableName { get; } = product + " (" + serial + ")";

    /// <summary>
    /// 別のモニターオブジェクトと同一かを返します。（製造番号、製品名が一致しているか）
    /// </summary>
    /// <param name="monitor">比較対象のモニタオブジェクト</param>
    /// <returns>製造番号、製品名が一致している場合はtrue、それ以外はfalse</returns>
    public bool IsSameMonitor(IMonitor? monitor)
    {
        // A null monitor is never considered the same, rather than throwing.
        if (monitor == null)
        {
            return false;
        }

        // Comparison is ordinal and case-sensitive on both fields; other IMonitor implementations
        // compare equal when both fields match.
        return Serial == monitor.Serial && Product == monitor.Product;
    }

    /// <summary>
    /// 別のモニターの製品名と一致しているかを返します
    /// </summary>
    /// <param name="monitor">比較対象のモニターオブジェクト</param>
    /// <returns>比較している側のモニターの製品名が対象のモニターの製品名と一致している場合はtrue、それ以外はfalse</returns>
    public bool IsSameProduct(IMonitor? monitor)
    {
        // Serial is ignored here, so different units of one product match.
        return monitor != null && Product == monitor.Product;
    }
}
