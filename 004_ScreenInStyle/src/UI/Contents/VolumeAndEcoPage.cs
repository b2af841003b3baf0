using ScreenInStyle.Common;
using ScreenInStyle.UI.Common;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// 音量＆エコ設定ページクラス
/// </summary>
public partial class VolumeAndEcoPage : SisContentPage
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="navigation">ナビゲーションサービス</param>
    /// <param name="suppress_token">抑止トークン</param>
    public VolumeAndEcoPage(INavigationService navigation, ISuppressToken suppress_token) : base(navigation)
    {
        // InitializeComponent must run before the binding context is set, so the named elements
        // such as Dummy exist when the view model's bindings are applied.
        InitializeComponent();

        // Each page instance gets its own view model built from the same navigation service and
        // suppress token.
        BindingContext = new VolumeAndEcoPageViewModel(navigation, suppress_token);
    }

    /// <summary>
    /// タップイベント処理
    /// </summary>
    /// <param name="sender">画面オブジェクト</param>
    /// <param name="e">イベント引数</param>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // ダミーにフォーカスを設定
        Dummy.Focus();
    }
}
