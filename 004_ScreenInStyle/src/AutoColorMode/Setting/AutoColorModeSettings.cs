/*
 * Stores the auto color mode settings: the on switch, an optional default mode and per-app modes.
 * Setters raise nothing, so callers must call NotifyChange after editing for AutoColorModeService
 * to re-evaluate Enabled.
 */
using static ZenlaLio.Emc;
using Newtonsoft.Json;
using ScreenInStyle.AppSettings;

namespace ScreenInStyle.AutoColorMode.Setting
{
    public record RegisteredApp(
        RunningApp App,
        FineContrast ColorMode);

    public class AutoColorModeSettings : IObservableSetting
    {
        public List<RegisteredApp> RegisteredApps { get; init; } = new();

        public bool Enabled { get; set; }

        public bool DefaultColorModeEnabled { get; set; }
        public FineContrast? DefaultColorMode { get; set; }


        public event EventHandler? SettingChanged;

        public void NotifyChange() =>
            SettingChanged?.Invoke(this, EventArgs.Empty);


        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
