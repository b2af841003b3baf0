extern alias mac;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Tests.Mac;
using ScreenInStyleCommon.SoftwareUpdate;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;

namespace ScreenInStyle.Tests.MacStart;

/// <summary>
/// The Mac program as its delegate and MauiProgram build it: App (with the style dictionaries the pages use) and
/// every service and page that AppServices registers resolve.
/// </summary>
[Collection("emc64")]
public class MauiProgramTests
{
    [Fact]
    public async Task EveryRegisteredServiceAndPageResolves()
    {
        // The program builds its UI on the main loop, which has a dispatcher; here the test's thread.
        DispatcherProvider.SetCurrent(new ThreadDispatcher());
        MacCatalystEssentials.Install();
        // As UIApplication.Main launches it: the delegate's WillFinishLaunching runs MauiProgram.CreateMauiApp().
        var app = new AppDelegate();
        app.WillFinishLaunching(null!, new Foundation.NSDictionary());
        Assert.IsType<mac::ScreenInStyle.App>(app.Services.GetRequiredService<IApplication>());
        // The update wizard's pages show a found update: the check finds one in the feed.
        using var listener = new HttpListener();
        listener.Prefixes.Add(new Uri(app.Services.GetRequiredService<IAppCapabilityService>().SisInformationUrl).GetLeftPart(UriPartial.Authority) + "/");
        listener.Start();
        var serving = SoftwareUpdateServiceTests.ServeFeed(listener, "99.0");
        await app.Services.GetRequiredService<ISoftwareUpdateService>().CheckUpdate();
        await serving;

        var registrations = new ServiceCollection();
        AppServices.SetupServices(registrations);
        foreach (var type in registrations.Select(x => x.ServiceType).Where(x => !x.IsGenericTypeDefinition).Distinct())
            Assert.All(app.Services.GetServices(type), Assert.NotNull);

        Assert.Equal(registrations.Count(x => x.ServiceType == typeof(IScreenInStyleFunctionService)),
            app.Services.GetServices<IScreenInStyleFunctionService>().Distinct().Count());
    }

    sealed class ThreadDispatcher : IDispatcherProvider, IDispatcher
    {
        public IDispatcher? GetForCurrentThread() => this;

        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action) => false;

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }
}
