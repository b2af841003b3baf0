using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.AppSettings;
using ScreenInStyleCommon.Common;
using ScreenInStyleCommon.Resources.Strings;
using ScreenInStyleCommon.SoftwareUpdate;
using ScreenInStyleCommon.SoftwareUpdate.State;
using ScreenInStyleCommon.UI;
using ScreenInStyleCommon.UI.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ScreenInStyle.UI.Contents
{
    public partial class VersionPageViewModel : DisposableObservableObject
    {

        public string AppName { get; }
        public string Version { get; }
        public string Copyright { get; }

        /// <summary>
        /// Assigning this property also raises can-execute changed for UpdateCommand through the
        /// attribute.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(UpdateCommand))]
        [property: SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "<保留中>")]
        public bool updateButtonVisible;

        [ObservableProperty]
        [property: SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "<保留中>")]
        public string updateMessage = "";

        /// <summary>
        /// Initialised from settings in the constructor; later changes are persisted by
        /// OnAutomaticallyCheckForUpdatesChanged.
        /// </summary>
        [ObservableProperty]
        [property: SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "<保留中>")]
        public bool automaticallyCheckForUpdates;

        private readonly ISoftwareUpdateService swup_service_;
        private readonly IAppSettingsService app_setting_service_;
        private readonly IDispatcherAdapter dispatcher_;

        public VersionPageViewModel(ISoftwareUpdateService swup_service,
                                    IAppSettingsService app_setting_service,
                                    IDispatcherAdapter dispatcher)
        {
            this.swup_service_ = swup_service;
            this.app_setting_service_ = app_setting_service;
            this.dispatcher_ = dispatcher;

            Assembly asm = Assembly.GetExecutingAssembly();
            Attribute[] productAttr = Attribute.GetCustomAttributes(asm, typeof(AssemblyProductAttribute));
            Attribute[] copyrightAttr = Attribute.GetCustomAttributes(asm, typeof(AssemblyCopyrightAttribute));

            // A missing attribute gives an empty string instead of an exception.
            this.AppName = productAttr.Length > 0 ? ((AssemblyProductAttribute)productAttr[0]).Product : "";
            this.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.Copyright = copyrightAttr.Length > 0 ? ((AssemblyCopyrightAttribute)copyrightAttr[0]).Copyright : "";
            // This assignment reaches OnAutomaticallyCheckForUpdatesChanged, which returns early
            // because the value equals the stored one, so construction never writes settings.
            this.AutomaticallyCheckForUpdates = app_setting_service.Settings.General.AutomaticallyCheckForUpdates;

            // Only the message is set here; the button flag and check command state stay untouched
            // until Enter.
            SetUpdateStatusLabel(swup_service.CurrentState);
        }

        [RelayCommand]
        private void Enter()
        {
            // Refreshing before subscribing shows any state change that happened while the page
            // was not entered.
            RefreshUpdateStatus(swup_service_.CurrentState);
            // Each call adds its own subscription to DisposableObjects, where it stays until Exit
            // clears that list.
            Observable.FromEventPattern<SoftwareUpdateState>(
                            h => swup_service_.StateChanged += h,
                            h => swup_service_.StateChanged -= h)
                        .Subscribe(x => RefreshUpdateStatus(x.EventArgs))
                        .AddTo(this.DisposableObjects);
        }

        [RelayCommand]
        private void Exit()
        {
            this.DisposableObjects.Clear();
        }

        [RelayCommand(CanExecute = nameof(CanCheckUpdate))]
        private async Task CheckUpdate()
        {
            await swup_service_.CheckUpdate();
        }

        [RelayCommand]
        private void Update()
        {
            swup_service_.StartUpdateWizard();
        }

        private bool CanCheckUpdate()
        {
            bool ret = true;
            // Checking is blocked only while Checking or Downloading; every other state, including
            // a failure, allows a new check.
            switch (swup_service_.CurrentState)
            {
                case Checking:
                case Downloading:
                    ret = false;
                    break;
            }
            return ret;
        }

        private bool CanUpdate()
        {
            bool ret = false;
            switch (swup_service_.CurrentState)
            {
                case NewUpdateAvailable:
                    ret = true;
                    break;
            }
            return ret;
        }

        private void SetUpdateStatusLabel(SoftwareUpdateState state)
        {
            // Downloading and WaittingForInstall show the same text as NewUpdateAvailable. Any
            // state not listed, such as a failure, falls through to the failed message.
            this.UpdateMessage = state switch
            {
                Idle => "",
                Checking => AppStrings.updateStatusChecking,
                NoUpdateAvailable => AppStrings.updateStatusNoUpdateAvailable,
                Downloading or NewUpdateAvailable or WaittingForInstall => AppStrings.updateStatusNewUpdateAvailable,
                _ => AppStrings.updateStatusFailed
            };
        }

        private void RefreshUpdateStatus(SoftwareUpdateState state)
        {
            this.UpdateButtonVisible = state is NewUpdateAvailable;

            // Only the can-execute notification goes through the dispatcher; the two properties
            // are set on the calling thread.
            this.dispatcher_.Dispatch(() =>
            {
                this.CheckUpdateCommand.NotifyCanExecuteChanged();
            });

            SetUpdateStatusLabel(state);
        }

        partial void OnAutomaticallyCheckForUpdatesChanged(bool value)
        {
            // Skips storing when the value already matches settings, as with the constructor's
            // initial assignment.
            if (this.app_setting_service_.Settings.General.AutomaticallyCheckForUpdates == value)
            {
                return;
            }

            this.app_setting_service_.Settings.General.AutomaticallyCheckForUpdates = value;
            // NotifyChange runs after Store's task finishes, whether it succeeded or faulted,
            // since ContinueWith is given no options; the continuation task itself is discarded.
            _ = this.app_setting_service_.Store().ContinueWith(_ =>
            {
                this.app_setting_service_.Settings.General.NotifyChange();
            });
        }

    }
}
