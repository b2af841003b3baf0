/*
 * Data holder describing one computer and its settings. It covers identity, network addresses,
 * domain membership, power, screen saver and lock settings, the app version and config, attached
 * monitors and command results. Nullable types let each value be absent.
 */
using System.Collections.Generic;

namespace ScreenInStyle.Models.Server
{
    public class Computer
    {
        public string name { get; set; }

        public string operatingSystem { get; set; }

        public string architecture { get; set; }

        /// <summary>
        /// Nullable so that an unknown value stays distinct from false.
        /// </summary>
        public bool? partOfDomain { get; set; }

        public string domain { get; set; }

        public string manufacturer { get; set; }

        public string model { get; set; }

        public string serial { get; set; }

        public string ipAddress { get; set; }

        public string ipv6Address { get; set; }

        public string macAddress { get; set; }

        public int? computerStatus { get; set; }

        public bool? monitorPowerStatus { get; set; }

        public string appVersion { get; set; }

        public AppConfig appConfig { get; set; }

        public string user { get; set; }

        public string department { get; set; }

        public int? timeZone { get; set; }

        public string language { get; set; }

        public bool? hibernationSleep { get; set; }

        public bool? screenSaver { get; set; }

        public bool? screenSaverPassword { get; set; }

        public bool? sleepPassword { get; set; }

        public int? monitorOffTimer { get; set; }

        public int? lockTimer { get; set; }

        public int? sleepTimer { get; set; }

        /// <summary>
        /// Stays null until assigned, and init sets it back to null rather than to an empty list,
        /// so readers must handle null.
        /// </summary>
        public List<Monitor> monitors { get; set; }

        public List<CommandResult> commandResults { get; set; }

        public Computer() => init();

        /// <summary>
        /// The constructor runs this, and it can be called again to reset an instance. Every
        /// property becomes null except name, which becomes an empty string. The monitors and
        /// commandResults references are dropped, not cleared, so other holders of those lists keep
        /// their contents.
        /// </summary>
        public void init()
        {
            name = string.Empty;
            operatingSystem = null;
            architecture = null;
            partOfDomain = null;
            domain = null;
            manufacturer = null;
            model = null;
            serial = null;
            ipAddress = null;
            ipv6Address = null;
            macAddress = null;
            computerStatus = null;
            monitorPowerStatus = null;
            appVersion = null;
            appConfig = null;
            user = null;
            department = null;
            timeZone = null;
            language = null;
            hibernationSleep = null;
            screenSaver = null;
            screenSaverPassword = null;
            sleepPassword = null;
            monitorOffTimer = null;
            lockTimer = null;
            sleepTimer = null;
            monitors = null;
            commandResults = null;
        }
    }
}
