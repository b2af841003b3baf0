/*
 * Holds one observable row of the progress grid: a number, monitor name, status text and a
 * MonitorProgressStatus, each exposed through generated notifying properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ScreenInStyle.ViewModels.FirmwareUpdate
{
    /// <summary>
    /// 更新進捗画面のグリッド行 ViewModel
    /// </summary>
    public partial class MonitorFirmwareUpdateProgressRowViewModel : ObservableObject
    {
        [ObservableProperty]
        private int no;

        [ObservableProperty]
        private string monitor = string.Empty;

        [ObservableProperty]
        private string statusText = string.Empty;

        [ObservableProperty]
        private MonitorProgressStatus status;
    }
}
