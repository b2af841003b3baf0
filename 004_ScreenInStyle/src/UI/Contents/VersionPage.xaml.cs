using Microsoft.Maui.Controls;
using ScreenInStyle.AppSettings;
using ScreenInStyle.UI.Common;
using ScreenInStyle.SoftwareUpdate;

namespace ScreenInStyle.UI.Contents
{
    public partial class VersionPage : SisContentPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="navigation">ナビゲーションサービス</param>
        /// <param name="app_setting_service">アプリケーション設定サービス</param>
        /// <param name="swup_service">Softwareアップデートサービス</param>
        public VersionPage(INavigationService navigation, IAppSettingsService app_setting_service, SoftwareUpdateService swup_service) : base(navigation)
        {
            //
            // 初期化処理
            //
            InitializeComponent();

            // バインディングコンテキストに VersionPageViewModel を設定する
            BindingContext = new VersionPageViewModel(swup_service, app_setting_service, new MauiDispatcherAdapter(Dispatcher));
        }
    }
}
