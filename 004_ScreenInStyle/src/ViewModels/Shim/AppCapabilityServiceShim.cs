using ScreenInStyle.AppSettings.Capability;
using System.Collections.Generic;

namespace ScreenInStyle.AppSettings.Capability
{
    /// <summary>
    /// What the installed program offers: the update feed, the update package type and the
    /// power timer choices.
    /// </summary>
    public interface IAppCapabilityService
    {
        string SisInformationUrl { get; }

        string UpdatePackageExtension { get; }

        PowerCapability PowerCapability { get; }
    }

    /// <summary>
    /// Timer choices of the power page: minutes to label.
    /// </summary>
    public class PowerCapability
    {
        public IDictionary<uint, string> PowerOffMinutesCandidates { get; init; }
        public IDictionary<uint, string> LockPcMinutesCandidates { get; init; }
        public IDictionary<uint, string> SleepPcMinutesCandidates { get; init; }
    }
}

namespace ScreenInStyle.ViewModels.Shim
{
    /// <summary>
    /// Windows: the values come from CapabilityController (the capabilities database).
    /// </summary>
    public class AppCapabilityServiceShim : IAppCapabilityService
    {
        public string SisInformationUrl => App.appController.capabilityController.sisInformationUrl;

        /// <summary>
        /// The Windows update package is an installer that runs by itself.
        /// </summary>
        public string UpdatePackageExtension => ".exe";

        public PowerCapability PowerCapability => new PowerCapability
        {
            PowerOffMinutesCandidates = App.appController.capabilityController.powerOffMinutesCandidates,
            LockPcMinutesCandidates = App.appController.capabilityController.lockPcMinutesCandidates,
            SleepPcMinutesCandidates = App.appController.capabilityController.sleepPcMinutesCandidates,
        };
    }
}
