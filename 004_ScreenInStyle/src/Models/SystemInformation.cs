/*
 * Gets the short OS name from Libeyesys and checks it for Windows 11 by exact text.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using ScreenInStyle.Libs;
using ScreenInStyle.Models.Server;

namespace ScreenInStyle.Models
{
    public class SystemInformation
    {
        public static string GetOSShortName()
        {
            string osShortName = Libeyesys.GetOSNameShort();
            return osShortName;
        }

        public static bool IsWindows11()
        {
            string osShortName = GetOSShortName();
            // The match is exact and case-sensitive, so any other text, including null, returns
            // false.
            if (osShortName == "Windows 11")
            {
                return true;
            }

            return false;
        }
    }
}
