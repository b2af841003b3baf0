using ScreenInStyle.Service.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Tests.FirmwareUpdate;

public class CheckRulesTests
{
    // Upper bound 60·2^n s, capped at 6 h; the drawn value is clamped to [60, upper].
    [Theory]
    [InlineData(0, 999, 60, null)]
    [InlineData(1, 90, 90, 121)]
    [InlineData(3, 1000, 480, 481)]
    [InlineData(3, 10, 60, 481)]
    [InlineData(10, 99999, 21600, 21601)]
    public void RetryBackoffDoublesAndIsClamped(int failures, int drawn, int expected, int? exclusiveUpper)
    {
        int? askedUpper = null;

        var seconds = RetryBackoffCalculator.CalculateSeconds(failures, (min, max) => { askedUpper = max; return drawn; });

        Assert.Equal(expected, seconds);
        Assert.Equal(exclusiveUpper, askedUpper);
    }

    // The monitor's current version of device 1 is 5.
    [Theory]
    [InlineData(ApplicabilityComparison.Equal, 5, true)]
    [InlineData(ApplicabilityComparison.Equal, 4, false)]
    [InlineData(ApplicabilityComparison.NotEqual, 5, false)]
    [InlineData(ApplicabilityComparison.LessThanOrEqual, 5, true)]
    [InlineData(ApplicabilityComparison.LessThan, 5, false)]
    [InlineData(ApplicabilityComparison.LessThan, 6, true)]
    [InlineData(ApplicabilityComparison.GreaterThanOrEqual, 6, false)]
    [InlineData(ApplicabilityComparison.GreaterThan, 4, true)]
    public void ApplicabilityComparesCurrentVersionWithCondition(ApplicabilityComparison comparison, uint version, bool applicable)
    {
        var manifest = Manifest(Package("a.efw2", new ApplicabilityCondition { Device = 1, Version = version, Comparison = comparison }));

        var selected = ApplicabilityMatcher.SelectPackage(manifest, new Dictionary<uint, uint> { [1] = 5 });

        Assert.Equal(applicable, selected is not null);
    }

    [Fact]
    public void FirstPackageWhoseConditionsAllHoldIsSelected()
    {
        var manifest = Manifest(
            Package("needsDevice2.efw2", new ApplicabilityCondition { Device = 2, Version = 0, Comparison = ApplicabilityComparison.GreaterThanOrEqual }),
            Package("both.efw2",
                new ApplicabilityCondition { Device = 1, Version = 5, Comparison = ApplicabilityComparison.Equal },
                new ApplicabilityCondition { Device = 3, Version = 9, Comparison = ApplicabilityComparison.LessThan }),
            Package("later.efw2", new ApplicabilityCondition { Device = 1, Version = 5, Comparison = ApplicabilityComparison.Equal }));

        var selected = ApplicabilityMatcher.SelectPackage(manifest, new Dictionary<uint, uint> { [1] = 5, [3] = 8 });

        Assert.Equal("both.efw2", selected.Firmware.File);
    }

    // The package brings device 1 to version 6.
    [Theory]
    [InlineData(1u, 5u, true)]
    [InlineData(1u, 6u, false)]
    [InlineData(2u, 5u, false)]
    public void UpdateIsNeededOnlyWhereADeviceIsNotAtThePackageVersion(uint device, uint current, bool needed)
    {
        var package = Package("a.efw2");
        package.Firmware.Version.Add(new DeviceVersionEntry { Device = 1, Version = 6 });

        Assert.Equal(needed, ApplicabilityMatcher.IsUpdateNeeded(package, new Dictionary<uint, uint> { [device] = current }));
    }

    private static ManifestJson Manifest(params PackageEntry[] packages) => new() { Packages = packages.ToList() };

    private static PackageEntry Package(string file, params ApplicabilityCondition[] conditions) => new()
    {
        Applicability = conditions.ToList(),
        Firmware = new FirmwareInfo { File = file },
    };
}
