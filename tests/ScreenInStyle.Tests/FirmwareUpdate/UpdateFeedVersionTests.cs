using Newtonsoft.Json;
using ScreenInStyleCommon.SoftwareUpdate;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.Tests.FirmwareUpdate;

// SoftwareUpdateController offers a feed package only when its version is above the app's own
// (PackageVersion > GetAppVersion()), and matches the OS version range inclusively.
public class UpdateFeedVersionTests
{
    [Theory]
    [InlineData("1.10.0.0", "1.9.0.0", true)]
    [InlineData("2.0", "1.99.99.99", true)]
    [InlineData("2.0", "2.0.0.0", false)]
    [InlineData("1.2.3.4", "1.2.3.5", false)]
    public void FeedPackageIsNewerOnlyWhenItsNumbersAreHigher(string feedVersion, string appVersion, bool newer)
    {
        var feed = JsonConvert.DeserializeObject<SisInformationJson>(
            $$$"""{"update_info":[{"target":{"os":"windows","version":{"min":"10.0","max":null}},"package":{"version":"{{{feedVersion}}}"}}]}""")!;
        var update = Assert.Single(feed.UpdateInfo);

        Assert.Equal(newer, update.PackageInfo.PackageVersion > new VersionNumber(appVersion));
        Assert.Equal(new VersionNumber(10, 0, 0, 0), update.Target.VersionRange!.MinVersion);
        Assert.Null(update.Target.VersionRange.MaxVersion);
    }

    [Theory]
    [InlineData("""{"update_info":[{"package":{"version":1.2}}]}""")]
    [InlineData("""{"update_info":[{"package":{"version":"1.2.x"}}]}""")]
    [InlineData("""{"update_info":[{"package":{"version":"1.2.3.4.5"}}]}""")]
    public void MalformedFeedVersionFailsTheWholeFeed(string json)
    {
        Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<SisInformationJson>(json));
    }
}
