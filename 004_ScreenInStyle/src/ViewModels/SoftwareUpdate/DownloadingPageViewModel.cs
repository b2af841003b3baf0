/*
 * Drives the download page. Enter subscribes to the update controller's state changes and starts
 * the package download in the background. Each reported state then updates the progress display,
 * moves on to the install page, or flags a failure. Cancel stops the download token and the update
 * wizard; Exit only unsubscribes and leaves the download running.
 */
using ScreenInStyle.Controllers;
using ScreenInStyle.Models;
using ScreenInStyle.Models.SystemHelpers;
using ScreenInStyle.Views.Common;
using ScreenInStyle.Views.Pages.SoftwareUpdate;
using ScreenInStyleCommon.SoftwareUpdate.State;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace ScreenInStyle.ViewModels.SoftwareUpdate
{
    internal class DownloadingPageViewModel : BindableBase
    {
        private string _ProgressPercentage = "0 %";
        public string ProgressPercentage {
            get => _ProgressPercentage;
            set => SetProperty(ref  _ProgressPercentage, value);
        }
        private int _CurrentProgress;
        public int CurrentProgress {
            get => _CurrentProgress;
            set {
                // ProgressPercentage changes only when the value really changes; for example, 42
                // gives "42 %".
                if (SetProperty(ref _CurrentProgress, value)) {
                    ProgressPercentage = string.Format("{0} %", _CurrentProgress);
                }
            }
        }
        private bool _DownloadFailed = false;
        public bool DownloadFailed {
            get => _DownloadFailed;
            set => SetProperty(ref _DownloadFailed, value);
        }

        public ICommand CancelCommand { get; }

        private readonly NavigationService navigation_;
        private readonly SoftwareUpdateController swup_controller_;
        private readonly Dispatcher dispatcher_;
        /// <summary>
        /// Created once per view model, so after Cancel the token stays cancelled for any later
        /// download.
        /// </summary>
        private CancellationTokenSource cts_ = new CancellationTokenSource();

        public DownloadingPageViewModel(NavigationService navigation, SoftwareUpdateController swup_controller, Dispatcher dispatcher)
        {
            navigation_ = navigation;
            swup_controller_ = swup_controller;
            dispatcher_ = dispatcher;

            CancelCommand = new DelegateCommand(Cancel);
        }
        public void Enter()
        {
            // Subscribing before the download starts keeps early state changes from being missed;
            // the download task is not awaited.
            swup_controller_.StateChanged += OnStateChanged;
            Task.Run(() =>
            {
                return swup_controller_.DownloadPackage(cts_.Token);
            });
        }

        public void Exit()
        {
            swup_controller_.StateChanged -= OnStateChanged;
        }

        private void Next()
        {
            // Navigation is queued on the dispatcher, so it runs on the page's thread whatever
            // thread raised the state change.
            dispatcher_.BeginInvoke(() => {
                navigation_.Navigate(new WaitInstallPage());
            });
        }

        private void Cancel()
        {
            cts_.Cancel();
            swup_controller_.CancelUpdateWizard();
        }
        private void OnStateChanged(object? sender, SoftwareUpdateState state)
        {
            // Downloading uses its own progress, WaittingForInstall forces 100, and any other
            // state, Failed included, resets progress to 0.
            CurrentProgress = state switch
            {
                Downloading d => d.Progress,
                WaittingForInstall => 100,
                _ => 0
            };

            if (state is WaittingForInstall)
            {
                Next();
            }
            else if (state is ScreenInStyleCommon.SoftwareUpdate.State.Failed)
            {
                DownloadFailed = true;
            }
        }
    }
}
