/*
 * Represents either a single monitor or a group of monitors as one selectable entry, labelled from
 * the first monitor's product and serial. ShowSpecialInformation sets a visibility flag and calls
 * the supplied callback so the UI can refresh. It then shows the information on every monitor in
 * parallel for about three seconds, and afterwards clears the flag and calls the callback again.
 */
using ZenlaLio;
using ScreenInStyle.MonitorManagement;
using ScreenInStyleCommon.Resources.Strings;

namespace ScreenInStyle.UI.Contents.HotkeyVM
{
    public class MonitorItem
    {
        public IEvsatorMonitor Monitor { get; }
        public IEnumerable<IEvsatorMonitor> Monitors { get; }
        public bool IsSpecialInformationVisible;

        public bool IsAny;

        public string DisplayText
        {
            get
            {
                if (IsAny)
                    return string.Format(AppStrings.allSerialNumberProductName, Monitor.DisplayProduct);

                return Monitor.DisplayProduct + " (" + Monitor.Serial + ")";
            }
        }

        public MonitorItem(IEvsatorMonitor monitor)
        {
            Monitors = new List<IEvsatorMonitor> { monitor };
            Monitor = monitor;
            IsAny = false;
        }

        public MonitorItem(IEnumerable<IEvsatorMonitor> monitors)
        {
            Monitors = monitors;
            // First throws on an empty sequence, so the group constructor needs at least one
            // monitor.
            Monitor = monitors.First();
            IsAny = true;
        }

        public async Task ShowSpecialInformation(Action notify_state_changed)
        {
            IsSpecialInformationVisible = true;
            notify_state_changed();


            await Task.Run(() => Monitors.AsParallel().ForAll(m =>
            {
                try
                {
                    m.ShowSpecialInformation();
                    // Blocks each monitor's worker for three seconds so that hiding follows
                    // showing; an EmcException skips the remaining calls for that monitor only.
                    Task.Delay(TimeSpan.FromSeconds(3)).Wait();
                    m.HideSpecialInformation();
                }
                catch (EmcException)
                {
                }
            }));

            IsSpecialInformationVisible = false;
            notify_state_changed();
        }
    }
}
