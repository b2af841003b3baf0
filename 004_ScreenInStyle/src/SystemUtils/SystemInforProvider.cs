using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.SystemUtils;

/// <summary>
/// The app and system facts of the Mac program that the update check sends and compares.
/// </summary>
internal class SystemInforProvider : ISystemInfoProvider
{
    public VersionNumber GetAppVersion()
    {
        var app_version = Assembly.GetExecutingAssembly().GetName().Version
            ?? throw new NotSupportedException("Failed to get the app version.");
        return new VersionNumber(app_version.Major, app_version.Minor, app_version.Build, app_version.Revision);
    }

    public string GetOsIdentifier() => "mac";

    /// <summary>
    /// "arm64" or "x64".
    /// </summary>
    public string GetArchitectureIdentifier() => RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();

    public VersionNumber GetOsVersion()
    {
        var os_version = Environment.OSVersion.Version;
        return new VersionNumber(os_version.Major, os_version.Minor, Math.Max(os_version.Build, 0), Math.Max(os_version.Revision, 0));
    }

    public CultureInfo GetCulture() => CultureInfo.CurrentUICulture;
}
