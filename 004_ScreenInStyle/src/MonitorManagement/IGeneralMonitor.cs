using System.Collections.ObjectModel;
using ScreenInStyle.Device;

#nullable enable

namespace ScreenInStyle.MonitorManagement;

/// <summary>
/// すべての機種に対応した基本的なモニタの機能を定義をするインターフェイス
/// </summary>
public interface IGeneralMonitor : IMonitor
{
    /// <summary>
    /// 本インスタンスがEIZO製モニタかどうかを示す値を取得します。
    /// </summary>
    bool IsEvsatorMonitor { get; }

    /// <summary>
    /// 本インスタンスがサポートしているモニタかどうかを示す値を取得します。
    /// </summary>
    bool IsSupported { get; }

    /// <summary>
    /// 本インスタンスから見えているスクリーン情報
    /// </summary>
    /// <remarks>配列の先頭がプライマリスクリーンの位置と同じ。</remarks>
    public ReadOnlyCollection<Screen> AssociatedScreens { get; }

    /// <summary>
    /// スクリーンの情報を更新
    /// </summary>
    /// <param name="associated_screens">スクリーン情報</param>
    /// <remarks>配列の先頭に入力するスクリーンがプライマリスクリーンの位置と同じ。</remarks>
    public void RefreshAssociatedScreens(IEnumerable<Screen> associated_screens);
}
