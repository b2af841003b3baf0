using System.Globalization;

namespace ScreenInStyleCommon.SystemUtils;

/// <summary>
/// Facts about the running program and system that the update check sends and compares.
/// </summary>
public interface ISystemInfoProvider
{
    VersionNumber GetAppVersion();

    string GetOsIdentifier();

    string GetArchitectureIdentifier();

    VersionNumber GetOsVersion();

    CultureInfo GetCulture();
}
