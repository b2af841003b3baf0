/*
 * Registers every service, page and view model of the app in the dependency-injection container
 * and is meant to be called once at startup, before the provider is built. Most feature services
 * are registered once as a concrete singleton and then exposed through their interfaces by factory
 * lambdas that resolve that concrete type, so each interface and the concrete type share one
 * object. Each feature also adds itself as another IScreenInStyleFunctionService, so resolving
 * IEnumerable<IScreenInStyleFunctionService> returns all of them in registration order, from
 * DeviceMonitor through OsdManager. Pages and most view models are transient, so each resolution
 * builds a new instance.
 */
using Microsoft.Maui.Dispatching;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.AutoColorMode;
using ScreenInStyle.Common;
using ScreenInStyle.Device;
using ScreenInStyle.Device.Platform;
using ScreenInStyle.Hotkey;
using ScreenInStyle.Hotkey.Platform;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.MultiMonitorSync;
using ScreenInStyle.MyColor;
using ScreenInStyle.Notification;
using ScreenInStyle.Slicer;
using ScreenInStyle.Slicer.Views;
using ScreenInStyle.SoftwareUpdate;
using ScreenInStyleCommon.SoftwareUpdate;
using ScreenInStyle.SystemUtils;
using ScreenInStyle.UI;
using ScreenInStyle.UI.Contents;
using ScreenInStyle.UI.Contents.AutoColorModeVM;
using ScreenInStyle.UI.Contents.HotkeyOsd;
using ScreenInStyle.UI.Contents.Hotkeys.LayoutPages;
using ScreenInStyle.UI.Contents.HotkeyVM;
using ScreenInStyle.UI.Contents.MultiMonitorSyncVM;
using ScreenInStyle.UI.Contents.Slicer;
using ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;
using ScreenInStyle.UI.Contents.SoftwareUpdateWizard;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle;

/// <summary>
/// アプリで使うサービス
/// </summary>
static class AppServices
{
    /// <summary>
    /// サービスのインスタンスを生成してセットする
    /// </summary>
    /// <param name="services"></param>
    public static void SetupServices(IServiceCollection services)
    {
        #region インフラ系のサービス

        // HttpClient
        services.AddHttpClient();
        // タイマー
        services.AddSingleton<ITimeoutTimer, TimeoutTimer>();
        // システム情報
        services.AddSingleton<ISystemInfoProvider, SystemInforProvider>();
        // アプリ設定
        services.AddSingleton<IAppSettingsService, AppSettingsService>(_ => new AppSettingsService(AppConstants.AppSettingsFilePath, AppConstants.MenuRestrictionsFilePath));
        // ディスプレイデータ収集
        services.AddSingleton<IMonitorDataCollector, MonitorDataCollector>();
        // システム音声
        services.AddSingleton<ISystemAudio, SystemAudio>();
        // システムマウス
        services.AddSingleton<IMouse, Mouse>();
        // サポートするディスプレイの機能情報
        services.AddSingleton<IMonitorCapabilityService, MonitorCapabilityService>(x => new MonitorCapabilityService(new(AppConstants.BuiltinMonitorCapabilityDataResourceName, AppConstants.CollectedMonitorCapabilityDataFilePath), x.GetRequiredService<IMonitorDataCollector>()));
        // サポートするアプリの情報
        services.AddSingleton<IAppCapabilityService, AppCapabilityService>();
        // 設定ブロック確認機構
        // ServiceSuppressChecker を使用して ISuppressChecker/ISuppressToken を共通のインスタンスに割り当てる
        services.AddSingleton<ServiceSuppressChecker>();
        // Forwarding through GetRequiredService matters here: AddSingleton<ISuppressToken,
        // ServiceSuppressChecker>() would build a second, separate checker for each interface, and
        // the two would not share state.
        services.AddSingleton<ISuppressToken>(x => x.GetRequiredService<ServiceSuppressChecker>());
        services.AddSingleton<ISuppressChecker>(x => x.GetRequiredService<ServiceSuppressChecker>());

        #endregion

        #region 独立性の高い機能のサービス

        // デバイス監視
        services.AddSingleton<DeviceMonitor>(x => new DeviceMonitor(new DeviceChangeDetector(new WatchDeviceInfo(1389))));
        // MonitorService below takes IDeviceMonitor, so it receives this same DeviceMonitor
        // instance rather than a new one.
        services.AddSingleton<IDeviceMonitor>(x => x.GetRequiredService<DeviceMonitor>());
        // First IScreenInStyleFunctionService registration, so DeviceMonitor comes first when all
        // function services are enumerated.
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<DeviceMonitor>());
        // ディスプレイ監視
        services.AddSingleton<MonitorService>(x => new MonitorService(x.GetRequiredService<IDeviceMonitor>(), new MonitorRegistry(x.GetRequiredService<IMonitorDataCollector>(), x.GetRequiredService<IMonitorCapabilityService>(), x.GetRequiredService<IAppSettingsService>(), new MonitorInstanceFactory()), new MonitorStateObserver(new IntervalTimer(TimeSpan.FromSeconds(5)))));
        // The MonitorService factory builds its own MonitorRegistry and a MonitorStateObserver
        // with a 5-second IntervalTimer; neither is registered in the container, so only this
        // instance holds them.
        services.AddSingleton<IMonitorService>(x => x.GetRequiredService<MonitorService>());
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<MonitorService>());
        // ショートカットキー
        services.AddSingleton<IHotkeyRegistry, HotkeyRegistry>();
        // HotkeyService has no interface registration; it can be reached only as the concrete type
        // or through the IScreenInStyleFunctionService list.
        services.AddSingleton<HotkeyService>();
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<HotkeyService>());
        // スライサー
        services.AddSingleton<ISlicerEventObserver, SlicerEventObserver>();
        // SlicerService, like the other concrete feature services here, gets its constructor
        // arguments from the container, so every interface it asks for must be registered
        // somewhere in this method.
        services.AddSingleton<SlicerService>();
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<SlicerService>());
        // マイカラー
        services.AddSingleton<MyColorService>();
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<MyColorService>());
        // 自動カラーモード
        services.AddSingleton<IAppMonitor, AppMonitor>();
        // AutoColorModeService can depend on IAppMonitor, which is registered just above as its
        // own singleton.
        services.AddSingleton<AutoColorModeService>();
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<AutoColorModeService>());
        // マルチモニター同期
        services.AddSingleton<MultiMonitorSyncService>();
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<MultiMonitorSyncService>());

        #endregion

        #region 複数の機能が連携して動作するサービス

        // トレイ
        services.AddSingleton<TrayService>();
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<TrayService>());
        // 通知
        services.AddSingleton<LocalNotificationService>();
        // The factory forwards to the concrete singleton, so ILocalNotificationService,
        // LocalNotificationService and the function-service entry all share one notification
        // service.
        services.AddSingleton<ILocalNotificationService, LocalNotificationService>(x => x.GetRequiredService<LocalNotificationService>());
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<LocalNotificationService>());
        // ソフトウェアアップデート
        services.AddSingleton<SoftwareUpdateService>(x => new SoftwareUpdateService(x.GetRequiredService<ISystemInfoProvider>(), x.GetRequiredService<IAppCapabilityService>(), x.GetRequiredService<IAppSettingsService>(), x.GetRequiredService<ILocalNotificationService>(), x.GetRequiredService<IHttpClientFactory>(), x.GetRequiredService<ISoftwareUpdateWizardManager>(), TimeSpan.FromSeconds(10), Path.Combine(AppConstants.AppDataDirectoryPath, "UpdatePackage")));
        // SoftwareUpdateService needs ISoftwareUpdateWizardManager, which is registered later in
        // the UI region; this works because factories run only at resolve time, once all
        // registrations are done.
        services.AddSingleton<ISoftwareUpdateService, SoftwareUpdateService>(x => x.GetRequiredService<SoftwareUpdateService>());
        // A consumer taking Lazy<ISoftwareUpdateService> does not construct SoftwareUpdateService
        // and its dependencies when it is itself built; the first access to Value resolves the
        // singleton, and the Lazy keeps that result for later calls.
        services.AddSingleton<Lazy<ISoftwareUpdateService>>(x => new Lazy<ISoftwareUpdateService>(() => x.GetRequiredService<ISoftwareUpdateService>()));
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<SoftwareUpdateService>());

        #endregion

        #region UI

        // アプリのトップシェル
        services.AddSingleton<ScreenInStyleMain>();
        // ウィンドウ管理
        services.AddSingleton<IWindowService, WindowService>();
        // ページ
        services.AddSingleton<INavigationService, NavigationService>();
        // The shell and its view model are transient while ScreenInStyleMain above is a singleton,
        // so each resolution of AppShell builds a fresh shell.
        services.AddTransient<AppShell>();
        services.AddTransient<AppShellViewModel>();
        services.AddTransient<MainPage>();
        // MainPage takes its view model as IMainPageViewModel.
        services.AddTransient<IMainPageViewModel>(x => x.GetRequiredService<MainPageViewModel>());
        // Because this view model is transient, each MainPageViewModel gets its own 10-second
        // IntervalTimer instead of sharing one, while the services passed in are shared
        // singletons.
        services.AddTransient<MainPageViewModel>(x => new MainPageViewModel(x.GetRequiredService<IMonitorService>(), x.GetRequiredService<IAppSettingsService>(), x.GetRequiredService<ISoftwareUpdateService>(), x.GetRequiredService<IDispatcher>(), x.GetRequiredService<INavigationService>(), new IntervalTimer(TimeSpan.FromSeconds(10))));
        services.AddTransient<VersionPage>();
        services.AddTransient<VolumeAndEcoPage>();
        services.AddTransient<ColorAdjustPage>();
        services.AddTransient<ColorAdjustPageViewModel>();
        services.AddTransient<HotkeyPage>();
        services.AddTransient<HotkeyPageViewModel>();
        services.AddTransient<MyColorSettingPage>();
        services.AddTransient<MyColorSettingPageViewModel>();
        services.AddTransient<SlicerPage>();
        services.AddTransient<SlicerPageViewModel>();
        // The preview screen factory and layout customizer are transient, so every page or view
        // model that takes them gets its own instance.
        services.AddTransient<ISlicerPreviewScreenFactory, SlicerPreviewScreenFactory>();
        services.AddTransient<ILayoutCustomizer, LayoutCustomizer>();
        services.AddTransient<LayoutSelectionPage>();
        services.AddTransient<LayoutSelectionPageViewModel>();
        services.AddTransient<LayoutSettingPage>();
        services.AddTransient<LayoutSettingPageViewModel>();
        services.AddTransient<AutoColorModePage>();
        services.AddTransient<AutoColorModePageViewModel>();
        services.AddTransient<MultiMonitorSyncPage>();
        services.AddTransient<MultiMonitorSyncPageViewModel>();
        // Singleton even though the wizard pages around it are transient, so SoftwareUpdateService
        // and the wizard pages share one wizard manager.
        services.AddSingleton<ISoftwareUpdateWizardManager, SoftwareUpdateWizardManager>();
        services.AddTransient<UpdateDetailsPage>();
        services.AddTransient<DownloadingPage>();
        services.AddTransient<WaitInstallPage>();
        services.AddTransient<WaitInstallPageViewModel>();
        // オーバーレイ表示
        services.AddSingleton<OsdManager>();
        // IOsdManager forwards to the singleton OsdManager instead of building a second overlay
        // manager.
        services.AddSingleton<IOsdManager, OsdManager>(x => x.GetRequiredService<OsdManager>());
        // Last IScreenInStyleFunctionService registration, so resolving a single
        // IScreenInStyleFunctionService returns OsdManager, and it comes last when the list is
        // enumerated.
        services.AddSingleton<IScreenInStyleFunctionService>(x => x.GetRequiredService<OsdManager>());
        // Reactive Extensionsのスケジューラー
        services.AddSingleton<System.Reactive.Concurrency.IScheduler>(System.Reactive.Concurrency.Scheduler.Default);

        #endregion
    }
}
