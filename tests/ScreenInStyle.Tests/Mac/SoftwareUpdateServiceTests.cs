using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Notification;
using ScreenInStyle.SoftwareUpdate;
using ScreenInStyle.SystemUtils;
using ScreenInStyle.UI.Contents.SoftwareUpdateWizard;
using ScreenInStyleCommon.SoftwareUpdate.State;

namespace ScreenInStyle.Tests.Mac;

// Shares the update feed's port with MacStart's test.
[Collection("emc64")]
public class SoftwareUpdateServiceTests : IDisposable
{
    readonly string dir_ = Directory.CreateTempSubdirectory("mac-update").FullName;

    public void Dispose() => Directory.Delete(dir_, true);

    class NoWizard : ISoftwareUpdateWizardManager
    {
        public bool IsWizardActive => false;
        public void Start() { }
        public void Dismiss() { }
        public void ActivateWizard() { }
    }

    /// <summary>
    /// Serves the update feed once at the sis_information_url of Capabilities/app.json.
    /// </summary>
    internal static async Task ServeFeed(HttpListener listener, string mac_version)
    {
        var context = await listener.GetContextAsync();
        var feed = "{ \"update_info\": [ "
            + "{ \"target\": { \"os\": \"windows\" }, \"package\": { \"version\": \"99.0\", \"urls\": { \"en\": \"http://127.0.0.1:47931/win.exe\" } } }, "
            + $"{{ \"target\": {{ \"os\": \"mac\" }}, \"package\": {{ \"version\": \"{mac_version}\", \"urls\": {{ \"en\": \"http://127.0.0.1:47931/mac.pkg\" }} }} }} ] }}";
        var body = Encoding.UTF8.GetBytes(feed);
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(body);
        context.Response.Close();
    }

    [Theory]
    [InlineData("99.0.1", true)]
    [InlineData("0.9", false)]
    public async Task CheckUpdateReportsOnlyANewerVersionFromTheFeed(string mac_version, bool newer)
    {
        AppPackage.Use();
        var capability = new AppCapabilityService();
        using var listener = new HttpListener();
        listener.Prefixes.Add(new Uri(capability.SisInformationUrl).GetLeftPart(UriPartial.Authority) + "/");
        listener.Start();
        var serving = ServeFeed(listener, mac_version);
        var settings = new AppSettingsService(Path.Combine(dir_, "settings.json"), Path.Combine(dir_, "menu_restrictions.json"));
        await settings.Load();
        var notifications = new Notifications();
        var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        var service = new SoftwareUpdateService(new SystemInforProvider(), capability, settings, notifications, http, new NoWizard(), TimeSpan.FromSeconds(10), Path.Combine(dir_, "UpdatePackage"));

        await service.CheckUpdate();
        await serving;

        if (newer)
            Assert.Equal("99.0.1.0", Assert.IsType<NewUpdateAvailable>(service.CurrentState).PackageInfo.PackageVersion.ToString());
        else
            Assert.IsType<NoUpdateAvailable>(service.CurrentState);
        Assert.Equal(newer ? 1 : 0, notifications.Shown.Count);
    }
}
