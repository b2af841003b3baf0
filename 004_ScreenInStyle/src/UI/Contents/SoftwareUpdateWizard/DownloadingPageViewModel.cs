/*
 * View model for the download step of an update wizard. Enter subscribes to the update service's
 * state events and starts the package download in the background. Each state event is turned into
 * a 0–1 progress value, a failure flag, or, on waiting-for-install, navigation to the next page
 * through the dispatcher. Cancel cancels the shared token and the wizard. Exit removes the
 * subscription and disposes that token source.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Dispatching;
using ScreenInStyleCommon.SoftwareUpdate;
using ScreenInStyleCommon.SoftwareUpdate.State;

namespace ScreenInStyle.UI.Contents.SoftwareUpdateWizard;

internal partial class DownloadingPageViewModel : ObservableObject
{
    public DownloadingPageViewModel(
        ITypeBasedNavigation navigation,
        ISoftwareUpdateService swup_service,
        IDispatcher dispatcher)
    {
        this.swup_service_ = swup_service;
        this.navigation_ = navigation;
        this.dispatcher_ = dispatcher;
    }

    [RelayCommand]
    private void Enter()
    {
        this.swup_service_.StateChanged += this.OnStatusChanged;

        // The download task is not awaited and its result is discarded, so progress and completion
        // reach this view model only through StateChanged.
        _ = Task.Run(
            async () =>
            {
                await this.swup_service_.DownloadPackage(this.cts_.Token);
            }
        );
    }

    [RelayCommand]
    private void Exit()
    {
        this.swup_service_.StateChanged -= this.OnStatusChanged;
        this.cts_.Dispose();
    }

    private async Task Next()
    {
        await this.navigation_.PushAsync(
            typeof(WaitInstallPage),
            animated: false
        );
    }

    [RelayCommand]
    private void Cancel()
    {
        // Cancels the token passed to the running download, then asks the service to cancel the
        // wizard.
        this.cts_.Cancel();
        this.swup_service_.CancelUpdateWizard();
    }

    [ObservableProperty]
    private double currentProgress;

    [ObservableProperty]
    private bool downloadFailed;

    [ObservableProperty]
    private string progressPercentage = "0 %";

    /// <summary>
    /// Runs before the new value is stored and truncates it: 0.456 becomes (int)45.6 = 45, giving
    /// "45 %".
    /// </summary>
    partial void OnCurrentProgressChanging(double value)
    {
        this.ProgressPercentage = $"{(int)(value * 100)} %";
    }

    private void OnStatusChanged(object? sender, SoftwareUpdateState state)
    {
        // Starting from the current value leaves progress unchanged for any state not matched
        // below.
        double progress = this.CurrentProgress;

        switch (state)
        {
            case Downloading dl:
                // The service reports percent, so a Progress of 37 becomes 0.37.
                progress = dl.Progress / 100.0;
                break;

            case WaittingForInstall:
                progress = 1.0;
                break;

            case Failed:
                progress = 0.0;
                break;
        }

        this.CurrentProgress = progress;

        if (state is WaittingForInstall)
        {
            // Navigation is posted through the dispatcher instead of running directly in the event
            // handler, and the returned task is discarded.
            _ = this.dispatcher_.DispatchAsync(this.Next);
        }
        else if (state is Failed failed)
        {
            this.DownloadFailed = true;
        }
    }

    /// <summary>
    /// Created once per view model and shared by Enter's download, Cancel and Exit.
    /// </summary>
    private readonly CancellationTokenSource cts_ = new();
    private readonly ISoftwareUpdateService swup_service_;
    private readonly ITypeBasedNavigation navigation_;
    private readonly IDispatcher dispatcher_;
}
