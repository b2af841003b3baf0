using ScreenInStyle.UI.Common;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// AutoColorModeの設定ページ
/// </summary>
public partial class AutoColorModePage : SisContentPage {
    public AutoColorModePage(AutoColorModePageViewModel view_model, INavigationService navigation)
        : base(navigation) {
        InitializeComponent();
        AppList.ItemTemplate = CreateAppInfoItemTemplate();
        RegisteredAppList.ItemTemplate = CreateRegisteredAppTemplate();
        BindingContext = view_model;
    }
}
