/*
 * Builds the page's XAML-defined content, then binds it to the view model passed into the
 * constructor.
 */
using CommunityToolkit.Maui.Behaviors;
using ScreenInStyle.UI.Common;

namespace ScreenInStyle.UI.Contents;

// MyColorSettingPage
public partial class MyColorSettingPage : SisContentPage
{
    #region メンバー
    #endregion


    #region 生成と終了
    public MyColorSettingPage(MyColorSettingPageViewModel view_model)
        : base()
    {
        InitializeComponent();
        // Controls created by InitializeComponent inherit this binding context, so their bindings
        // read from the view model.
        BindingContext = view_model;
    }
    #endregion


    #region プロパティ
    #endregion


    #region メソッド
    #endregion
}
