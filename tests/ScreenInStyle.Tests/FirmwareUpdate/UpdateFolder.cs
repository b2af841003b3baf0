using System.Security.Cryptography;
using Newtonsoft.Json;
using ScreenInStyle.Models.Settings;
using ScreenInStyle.Service.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.Tests.FirmwareUpdate;

/// <summary>
/// A local folder as the update source, a signing key whose public half the verifier reads, and
/// the program's cache and state store over them.
/// </summary>
internal sealed class UpdateFolder : IDisposable
{
    public const string Product = "EV2785";
    public static readonly byte[] Firmware = { 1, 2, 3, 4, 5, 6, 7, 8 };

    private readonly string _dir = Directory.CreateTempSubdirectory("fwu").FullName;
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);

    public UpdateFolder()
    {
        Directory.CreateDirectory(SourceDir);
        File.WriteAllText(PublicKeyPath, _key.ExportSubjectPublicKeyInfoPem());
        File.WriteAllBytes(Path.Combine(SourceDir, "fw.efw2"), Firmware);
        Clock.UtcNow = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        Settings.RootUri = Root;
        Settings.CheckInterval = CheckInterval.Daily;
    }

    public string Root => Path.Combine(_dir, "share");
    public string SourceDir => Path.Combine(Root, Product);
    public string CacheDir => Path.Combine(_dir, "cache");
    public string StateFile => Path.Combine(_dir, "fwu_states.json");
    public string PublicKeyPath => Path.Combine(_dir, "key.pem");
    public FixedClock Clock { get; } = new();
    public CentrallyManagedFirmwareUpdateSettings Settings { get; } = new();

    public FirmwareUpdateCache NewCache(IUpdateSourceFactory? factory = null) => new(
        new FirmwareUpdateStateStore(StateFile),
        factory ?? new LocalFolderSourceFactory(),
        new EcdsaSignatureVerifier(PublicKeyPath),
        Clock,
        Settings,
        () => new VersionNumber(1, 0, 0, 0),
        CacheDir);

    /// <summary>
    /// One package for device 1 at version 5 or below, updating it to 6, signed.
    /// </summary>
    public ManifestJson NewManifest()
    {
        var manifest = new ManifestJson
        {
            SchemaVersion = 1,
            ProductCode = Product,
            SisMinVersion = "1.0",
            Packages =
            {
                new PackageEntry
                {
                    Applicability = { new ApplicabilityCondition { Device = 1, Version = 5, Comparison = ApplicabilityComparison.LessThanOrEqual } },
                    Firmware = new FirmwareInfo
                    {
                        Version = { new DeviceVersionEntry { Device = 1, Version = 6 } },
                        File = "fw.efw2",
                        Size = Firmware.Length,
                        Sha256 = Convert.ToHexString(SHA256.HashData(Firmware)).ToLowerInvariant(),
                    },
                },
            },
        };
        Sign(manifest);
        return manifest;
    }

    public void Sign(ManifestJson manifest)
    {
        foreach (var package in manifest.Packages)
        {
            package.Signature = Convert.ToBase64String(_key.SignData(
                SignaturePayloadBuilder.BuildUtf8Bytes(manifest, package),
                HashAlgorithmName.SHA256,
                DSASignatureFormat.Rfc3279DerSequence));
        }
    }

    public void Publish(ManifestJson manifest) =>
        File.WriteAllText(Path.Combine(SourceDir, "manifest.json"), JsonConvert.SerializeObject(manifest));

    public void Dispose()
    {
        _key.Dispose();
        Directory.Delete(_dir, recursive: true);
    }

    internal sealed class FixedClock : IClock
    {
        public DateTime UtcNow { get; set; }
    }

    /// <summary>
    /// Hands the program's SmbUpdateSource a local folder instead of a UNC share.
    /// </summary>
    private sealed class LocalFolderSourceFactory : IUpdateSourceFactory
    {
        public IUpdateSource Create(string rootUri) => new SmbUpdateSource(rootUri);
    }
}
