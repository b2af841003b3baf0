/*
 * Ties the app's services together. The constructor blocks on loading settings, so everything
 * after it reads loaded values. It pushes the MyColor enabled and running states into the tray
 * menu and keeps them updated through events. It also routes tray requests to open the window, run
 * MyColor or quit. Start registers the startup item and then starts each module, and Stop stops
 * each module. Both walk the modules in the order they were injected, and a failing module is
 * logged without stopping the rest.
 */
using NLog;
using ScreenInStyle.AppSettings;
using ScreenInStyle.MyColor;
using ScreenInStyle.SystemUtils;
using ScreenInStyle.UI;

namespace ScreenInStyle;

using global::ZenlaLio;

/// <summary>
/// ScreenInStyleメイン処理クラス
/// </summary>
internal class ScreenInStyleMain
{
    private static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();

    private readonly List<IScreenInStyleFunctionService> modules_ = new List<IScreenInStyleFunctionService>();

	#region メソッド

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public ScreenInStyleMain(
        IAppSettingsService app_setting_service,
        TrayService tray_service,
        IWindowService window_service,
        MyColorService mycolor_service,
        IEnumerable<IScreenInStyleFunctionService> modules)
	{
        // The modules are copied into a list once, so Start and Stop both see the same modules in
        // the same order.
        modules_.AddRange(modules);

        // スレッドアンセーフ状態に Emc を初期化する。
        // これによりスレッドごとにEizo_Manager_Createを呼ばなくても良くなる。
        Emc.SetThreadUnsafeOption(true);

        // App Settingをロードする
        app_setting_service.Load().Wait();

        // MyColorEnabledの状態を反映
        tray_service.SetMyColorEnabled(app_setting_service.Settings.MyColor.Enabled);
        // 設定変更があった場合はトレイメニューの状態も更新する。
        app_setting_service.Settings.MyColor.SettingChanged += (_, _) =>
        {
            tray_service.SetMyColorEnabled(app_setting_service.Settings.MyColor.Enabled);
        };
        // 明るさ調整制御の稼働状態が変更した場合はトレイメニューの状態を更新する。
        mycolor_service.RunningStateChanged += (_, new_state) =>
        {
            tray_service.NotifyMyColorStateChanged(new_state);
        };

        // メニューからウィンドウ表示の要求があったとき
        tray_service.OpenWindowRequested += (o, e) =>
        {
            window_service.OpenMainWindow();
        };
        // メニューから明るさ調整の実行要求があったとき
        tray_service.RunMyColorRequested += (o, e) =>
        {
            mycolor_service.ApplySettings(true);
        };
        // メニューから終了要求があったとき
        tray_service.ExitRequested += (o, e) =>
        {
            // If Application.Current is null, the exit request is ignored.
            Application.Current?.Quit();
        };

    }


    /// <summary>
    /// 初期化
    /// </summary>
    public void Start()
	{
        logger_.Info("Start Screen InStyle App.");

        // A failed registration is caught and logged inside RegisterStartupItem, so the modules
        // still start.
        this.RegisterStartupItem();

        modules_.ForEach(x => {
            try {
                x.Start();
            } catch (Exception e) {
                logger_.Error(e, "Failed to start service.");
            }
        });
	}


	/// <summary>
	/// 終了中の処理
	/// </summary>
    public void Stop()
    {
        logger_.Info("Stop Screen InStyle App.");

        modules_.ForEach(x => {
            try {
                x.Stop();
            } catch (Exception e) {
                logger_.Error(e, "Failed to stop service.");
            }
        });
    }

    private void RegisterStartupItem()
    {
        try
        {
            StartupItem.Register("Screen InStyle");
        }
        catch (Exception e)
        {
            logger_.Error(e);
        }
    }
	#endregion
}
