using System.Reflection;
using ScreenInStyle.Controllers;
using ScreenInStyle.Models;
using AppStrings = ScreenInStyleCommon.Resources.Strings.AppStrings;

namespace ScreenInStyle.Tests.WindowsData
{
    /// <summary>
    /// The capabilities database shipped with the Windows program, read by its own CapabilityController.
    /// </summary>
    public class CapabilitiesDatabaseTests
    {
        [Fact]
        public void ShippedDatabaseGivesEveryJobItsCandidatesAndThePresetMonitors()
        {
            // The controller reads %ProgramData%\EVSATOR\Screen InStyle\capabilities; here the copy next to the tests.
            typeof(CapabilityController).GetField("_path", BindingFlags.NonPublic | BindingFlags.Static)!
                .SetValue(null, Path.Combine(AppContext.BaseDirectory, "WindowsData", "capabilities"));
            var capabilities = new CapabilityController();

            capabilities.deserialize();

            Assert.StartsWith("http://127.0.0.1:", capabilities.sisInformationUrl);
            Assert.Equal("User2", capabilities.allColorModes[(uint)MonitorCapability.ColorModeType.Custom02]);
            // PowerPage's defaults (5, 10 and 0 minutes) are among the candidates; 0 is shown as off.
            Assert.Equal(("5", "10", AppStrings.minute0), (capabilities.powerOffMinutesCandidates[5],
                capabilities.lockPcMinutesCandidates[10], capabilities.sleepPcMinutesCandidates[0]));
            Assert.Contains("12:00", capabilities.maxTimeCandidates);
            Assert.Contains("20:00", capabilities.minTimeCandidates);
            Assert.True(capabilities.maxColorTemperatureCandidates.ContainsKey(6500) && capabilities.minColorTemperatureCandidates.ContainsKey(4000));
            Assert.Equal((3u, 0x31u), (capabilities.hotkeyCandidates[0].modifierKey, capabilities.hotkeyCandidates[0].keyCode));
            Assert.Equal(3, capabilities.slicerLayoutPresets.Count);
            Assert.Equal(new[] { "pbyp", "pinp" }, capabilities.pbyppinpLayoutPresets.Select(l => l.Id));

            var monitor = capabilities.monitorCapabilities.Single(m => m.product == "EV3895");
            Assert.Equal(MonitorCapability.MeasureType.Linear, monitor.measureType);
            Assert.Equal("HDMI 2", monitor.inputPorts[(uint)MonitorCapability.InputPort.HDMI2]);
            Assert.Equal(string.Format(AppStrings.screenPosition, 4), monitor.inputPortScreens[3]);
        }
    }
}

// CapabilityController logs its errors through the WPF App; the test assembly gives it just the logger.
namespace ScreenInStyle
{
    internal class App
    {
        internal static readonly Controller appController = new();

        internal class Controller
        {
            internal readonly Logs logController = new();
        }

        internal class Logs
        {
            internal readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(App));
        }
    }
}

// Namespaces that MonitorCapability.cs names and WPF holds; nothing of them is used.
namespace System.Windows.Controls { }
namespace System.Windows.Interop { }
