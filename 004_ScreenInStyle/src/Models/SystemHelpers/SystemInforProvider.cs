/*
 * Supplies the app version, OS name, CPU architecture, OS version and UI culture through
 * ISystemInfoProvider, reading each one from the runtime on every call.
 */
using ScreenInStyle.Libs;
using ScreenInStyle.Models.Server;
using ScreenInStyleCommon.SystemUtils;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ScreenInStyle.Models.SystemHelpers
{
    class SystemInforProvider : ISystemInfoProvider
    {
        public VersionNumber GetAppVersion()
        {
            var appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // The version comes from the assembly that runs this code; if it is missing, the
            // method throws NotSupportedException instead of returning a partial value.
            if (appVersion is null) { throw new NotSupportedException("Failed to get the app version."); }
            VersionNumber SemanticVersion = new VersionNumber(appVersion.Major, appVersion.Minor, appVersion.Build, appVersion.Revision);

            return SemanticVersion;
        }

        public string GetOsIdentifier()
        {
            return "windows";
        }

        public string GetArchitectureIdentifier()
        {
            var architecture = RuntimeInformation.OSArchitecture;
            // Returns the Architecture enum name as .NET spells it, such as "X64" or "Arm64".
            return architecture.ToString();
        }

        public VersionNumber GetOsVersion()
        {
            // https://learn.microsoft.com/ja-jp/dotnet/api/system.environment.osversion
            Version osVersion = Environment.OSVersion.Version;
            VersionNumber SemanticVersion = new VersionNumber(osVersion.Major, osVersion.Minor, osVersion.Build, osVersion.Revision);
            return SemanticVersion;
        }

        /// <summary>
        /// アプリケーションの現在のリソース文字列カルチャ (表示用言語) を取得します。
        /// </summary>
        public System.Globalization.CultureInfo GetCulture()
        {
            // https://learn.microsoft.com/ja-jp/dotnet/api/system.globalization.cultureinfo.currentuiculture
            return System.Globalization.CultureInfo.CurrentUICulture;
        }
    }
}
