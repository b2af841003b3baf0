extern alias mac;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using ScreenInStyle.AppSettings;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Tests.Mac;
using ScreenInStyle.UI;

namespace ScreenInStyle.Tests.MacUI;

/// <summary>
/// The Mac program's services as AppServices registers them, over the stand-in's two monitors; settings and the
/// monitor service of <see cref="MacMonitors"/> (temporary folder), the application with its style dictionaries
/// (pages inflate their XAML against them), a dispatcher that runs work at once, and Shell navigation recorded.
/// </summary>
sealed class MacUiApp : IDisposable
{
    public MacMonitors Mac { get; } = new();

    public IServiceProvider Services { get; private set; } = null!;

    public List<IEvsatorMonitor> Monitors { get; private set; } = [];

    public List<string> Routes { get; } = [];

    MonitorService monitor_service_ = null!;

    public static async Task<MacUiApp> Start()
    {
        var app = new MacUiApp();
        (app.monitor_service_, app.Monitors) = await app.Mac.StartMonitorService();
        app.monitor_service_.Stop();

        DispatcherProvider.SetCurrent(new InlineDispatcher());
        // As MauiProgram: the toolkit's XAML namespace is found among the loaded assemblies.
        CommunityToolkit.Maui.AppBuilderExtensions.UseMauiCommunityToolkit(MauiApp.CreateBuilder());
        var services = new ServiceCollection();
        services.AddLocalization();
        services.AddLogging();
        AppServices.SetupServices(services);
        services.AddSingleton<IAppSettingsService>(app.Mac.Settings);
        services.AddSingleton(app.monitor_service_);
        services.AddSingleton<IDispatcher>(new InlineDispatcher());
        services.AddSingleton<INavigationService>(new RecordedNavigation(app.Routes));
        app.Services = services.BuildServiceProvider();
        IPlatformApplication.Current = new PlatformApplication(app.Services);
        Microsoft.Maui.Controls.Application.Current = new mac::ScreenInStyle.App(app.Services);
        return app;
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public void Dispose() => Mac.Dispose();

    sealed class InlineDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        public IDispatcher? GetForCurrentThread() => this;
    }

    sealed class PlatformApplication(IServiceProvider services) : IPlatformApplication
    {
        public IServiceProvider Services => services;

        public IApplication Application => null!;
    }

    sealed class RecordedNavigation(List<string> routes) : INavigationService
    {
        public Task GoToAsync(ShellNavigationState state)
        {
            routes.Add(state.Location.OriginalString);
            return Task.CompletedTask;
        }

        public Task GoToAsync(ShellNavigationState state, Dictionary<string, object> parameters) => GoToAsync(state);
    }
}
