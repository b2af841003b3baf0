/*
 * Code-behind for a content page whose XAML layout is built by InitializeComponent; its one
 * handler answers a tap gesture by moving focus to the element named Dummy, so any Entry that held
 * focus loses it.
 */
using CommunityToolkit.Maui.Behaviors;
using ScreenInStyle.Common;
using ScreenInStyle.Common.Log;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Components;

namespace ScreenInStyle.UI.Contents;

public partial class VolumeAndEcoPage : SisContentPage
{
    //-------------------------------------------------------------------------

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    public VolumeAndEcoPage()
    {
        // This must run before the tap handler can use Dummy, since the fields named in the XAML
        // are assigned here.
        InitializeComponent();
    }

    //-------------------------------------------------------------------------

    /// <summary>
    /// タップジェスチャーレコグナイザーのタップ時イベントのハンドラです。<br />
    /// フォーカスを奪って、モニターの音量や省エネ状態が表示通りになるのを防ぎます。
    /// </summary>
    /// <param name="sender">イベント発行者。</param>
    /// <param name="e">イベントの引数。</param>
    private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
        // フォーカスを奪って、Entryからフォーカスを外し、Entryに未設定の値が表示されないようにする
        Dummy.Focus();
    }
}
