using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.AppSettings;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// What <see cref="MainPage"/> binds to.
/// </summary>
public interface IMainPageViewModel
{
    MenuRestrictions MenuRestrictions { get; }
    ObservableCollection<MonitorData> Monitors { get; }
    MonitorData? SelectedMonitor { get; set; }
    bool NewUpdateIsAvailable { get; }
    bool UnsupportedMonitorExists { get; }
    bool DisconnectedMonitorExists { get; }
    bool SelectedMonitorIsLocked { get; }
    bool AutoEcoViewEnableMonitorNotFound { get; }
    bool CollidingAutoEcoView { get; }
    IAsyncRelayCommand EnterCommand { get; }
    IRelayCommand ExitCommand { get; }
    IAsyncRelayCommand<string> NavigateCommand { get; }
    IAsyncRelayCommand<string> NavigateWithMonitorCommand { get; }
    IAsyncRelayCommand IdentifyMonitorCommand { get; }
    IRelayCommand StartUpdateWizardCommand { get; }
}
