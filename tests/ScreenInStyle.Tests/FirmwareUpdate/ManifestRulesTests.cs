using Newtonsoft.Json;
using ScreenInStyle.Service.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.Tests.FirmwareUpdate;

public class ManifestRulesTests
{
    private static readonly VersionNumber AppVersion = new(1, 0, 0, 0);

    // Each case changes one field of a valid manifest and signs it again, except "tampered",
    // which changes the size after signing.
    [Theory]
    [InlineData("valid", true)]
    [InlineData("productCodeOtherCase", true)]
    [InlineData("schemaVersion2", false)]
    [InlineData("otherProduct", false)]
    [InlineData("sisMinVersionMalformed", false)]
    [InlineData("sisMinVersionAboveApp", false)]
    [InlineData("noPackages", false)]
    [InlineData("fileInSubfolder", false)]
    [InlineData("fileWithDotDot", false)]
    [InlineData("deviceTwiceInVersions", false)]
    [InlineData("tampered", false)]
    public void ValidatorAcceptsOnlySoundSignedManifests(string change, bool accepted)
    {
        using var folder = new UpdateFolder();
        var manifest = folder.NewManifest();
        var package = manifest.Packages[0];
        switch (change)
        {
            case "productCodeOtherCase": manifest.ProductCode = UpdateFolder.Product.ToLowerInvariant(); break;
            case "schemaVersion2": manifest.SchemaVersion = 2; break;
            case "otherProduct": manifest.ProductCode = "EV9999"; break;
            case "sisMinVersionMalformed": manifest.SisMinVersion = "1..0"; break;
            case "sisMinVersionAboveApp": manifest.SisMinVersion = "1.0.0.1"; break;
            case "noPackages": manifest.Packages.Clear(); break;
            case "fileInSubfolder": package.Firmware.File = "sub/fw.efw2"; break;
            case "fileWithDotDot": package.Firmware.File = "fw..efw2"; break;
            case "deviceTwiceInVersions": package.Firmware.Version.Add(new DeviceVersionEntry { Device = 1, Version = 7 }); break;
        }
        folder.Sign(manifest);
        if (change == "tampered") package.Firmware.Size++;

        var parsed = ManifestValidator.ParseAndValidate(
            JsonConvert.SerializeObject(manifest), UpdateFolder.Product, AppVersion, new EcdsaSignatureVerifier(folder.PublicKeyPath));

        Assert.Equal(accepted, parsed is not null);
    }

    [Theory]
    [InlineData("null")]
    [InlineData("{")]
    [InlineData("""{"schemaVersion":1,"productCode":"EV2785","packages":[]}""")]
    [InlineData("""{"schemaVersion":1,"productCode":"EV2785","sisMinVersion":"1.0","packages":[{"signature":"","applicability":[{"device":1,"version":5,"comparison":0}],"firmware":{"version":[],"file":"f","size":1,"sha256":""}}]}""")]
    public void MalformedJsonIsRejectedWithoutThrowing(string json)
    {
        Assert.Null(ManifestValidator.ParseAndValidate(json, UpdateFolder.Product, AppVersion, new EcdsaSignatureVerifier("missing.pem")));
    }

    [Fact]
    public void SignaturePayloadIsTheFixedLineForm()
    {
        using var folder = new UpdateFolder();
        var manifest = folder.NewManifest();
        manifest.ProductCode = "EV\"27\n85";

        var payload = SignaturePayloadBuilder.Build(manifest, manifest.Packages[0]);

        Assert.Equal(
            "SIS-FWU-PKG-SIG-V1\n" +
            "productCode=\"EV\\\"27\\n85\"\n" +
            "sisMinVersion=\"1.0\"\n" +
            "applicability.count=1\n" +
            "applicability[0].device=1\n" +
            "applicability[0].version=5\n" +
            "applicability[0].comparison=le\n" +
            "firmware.version.count=1\n" +
            "firmware.version[0].device=1\n" +
            "firmware.version[0].version=6\n" +
            "firmware.file=\"fw.efw2\"\n" +
            "firmware.size=8\n" +
            $"firmware.sha256=\"{manifest.Packages[0].Firmware.Sha256}\"\n",
            payload);
    }

    [Theory]
    [InlineData("notBase64")]
    [InlineData("noKeyFile")]
    public void SignatureCheckFails(string fault)
    {
        using var folder = new UpdateFolder();
        var manifest = folder.NewManifest();
        var keyPath = folder.PublicKeyPath;
        if (fault == "notBase64") manifest.Packages[0].Signature = "***";
        if (fault == "noKeyFile") keyPath = Path.Combine(Path.GetTempPath(), "no-such-key.pem");

        Assert.False(new EcdsaSignatureVerifier(keyPath).Verify(manifest, manifest.Packages[0]));
    }
}
