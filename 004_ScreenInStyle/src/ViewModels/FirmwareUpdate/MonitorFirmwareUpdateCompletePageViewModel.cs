/*
 * Builds the completion screen from a single read of the update service's current state. A
 * matching Completed state fills one grid row per monitor and picks a summary. A matching Failed
 * state shows the all-failed summary with a reason and error code and hides the grid. Any other
 * state shows the generic failed summary. The Close command first dismisses the service's result
 * and then the wizard.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.Models.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;
using State = ScreenInStyleCommon.FirmwareUpdate.State;
using System;
using ScreenInStyleCommon.Resources.Strings;
using System.Collections.ObjectModel;

namespace ScreenInStyle.ViewModels.FirmwareUpdate
{
    /// <summary>
    /// 更新完了画面の ViewModel。サービスの最終状態を反映します。
    /// </summary>
    /// <remarks>
    /// ページ生成時点で <see cref="IFirmwareUpdateService.CurrentState"/> を一度だけ
    /// 参照するスナップショット方式のため、その後に発生した状態変化はこの画面には反映されません。
    /// </remarks>
    public partial class MonitorFirmwareUpdateCompletePageViewModel : ObservableObject
    {
        private readonly IFirmwareUpdateService firmwareUpdateService_;
        private readonly IMonitorFirmwareUpdateWizardManager wizardManager_;

        /// <summary>
        /// Derived from FailureMessage, whose NotifyPropertyChangedFor attribute raises this
        /// property's change notification; it stays false in the Completed and default branches,
        /// which never set a message.
        /// </summary>
        public bool IsFailureMessageVisible => !string.IsNullOrEmpty(FailureMessage);

        [ObservableProperty]
        private string summary = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsFailureMessageVisible))]
        private string failureMessage = string.Empty;

        [ObservableProperty]
        private bool isResultsVisible = true;

        public ObservableCollection<MonitorFirmwareUpdateCompleteRowViewModel> Results { get; } = new();

        /// <param name="productCode">この画面が担当する製品のコード</param>
        public MonitorFirmwareUpdateCompletePageViewModel(string productCode, IFirmwareUpdateService firmwareUpdateService, IMonitorFirmwareUpdateWizardManager wizardManager)
        {
            firmwareUpdateService_ = firmwareUpdateService;
            wizardManager_ = wizardManager;

            // この画面の担当製品に対応する状態で分岐する。他製品の直近結果で
            // 自製品を誤表示しないよう、製品コードを照合する。
            switch (firmwareUpdateService_.CurrentState)
            {
                // 一部成功・全て成功は Completed 結果で表示する
                case State.Completed completed when string.Equals(completed.ProductCode, productCode, StringComparison.OrdinalIgnoreCase):
                    PopulateCompletedState(completed.Result);
                    break;

                case State.Failed failed when string.Equals(failed.ProductCode, productCode, StringComparison.OrdinalIgnoreCase):
                    Summary = AppStrings.monitorFirmwareUpdateSummaryAllFailed;
                    // Joins the localized reason text with the error-code label and the reason's
                    // display code in parentheses; a non-empty message makes
                    // IsFailureMessageVisible true.
                    FailureMessage = $"{ToFailureMessage(failed.FailureReason)} ({AppStrings.monitorFirmwareUpdateErrorCode} {failed.FailureReason.ToDisplayCode()})";
                    // A Failed state carries no per-monitor details, so Results stays empty and
                    // the grid is hidden.
                    IsResultsVisible = false;
                    break;

                // Reached when the state is neither Completed nor Failed, or when its product code
                // differs from productCode; Results stays empty and the grid stays visible.
                default:
                    Summary = AppStrings.monitorFirmwareUpdateSummaryFailed;
                    break;
            }
        }

        private void PopulateCompletedState(UpdateResultSummary summary)
        {
            foreach (MonitorResult monitor in summary.Details)
            {
                // Rows follow the order of Details and all share summary.NewVersion; a monitor
                // with a null Error gets an empty error code.
                Results.Add(new MonitorFirmwareUpdateCompleteRowViewModel(
                    monitor.No,
                    monitor.Monitor.DisplayName,
                    monitor.Succeeded,
                    summary.NewVersion,
                    monitor.Error?.Code.ToDisplayCode() ?? string.Empty));
            }

            // Any Overall value other than AllSucceeded or AllFailed, such as a partial result, falls
            // back to the generic failed summary.
            Summary = summary.Overall switch
            {
                OverallResult.AllSucceeded => AppStrings.monitorFirmwareUpdateSummarySuccess,
                OverallResult.AllFailed => AppStrings.monitorFirmwareUpdateSummaryAllFailed,
                _ => AppStrings.monitorFirmwareUpdateSummaryFailed,
            };
        }

        /// <summary>
        /// Only TargetMonitorNotFound has its own text; every other reason maps to the generic
        /// failure message.
        /// </summary>
        private static string ToFailureMessage(ProductUpdateFailureReason reason) => reason switch
        {
            ProductUpdateFailureReason.TargetMonitorNotFound => AppStrings.monitorFirmwareUpdateFailureTargetMonitorNotFound,
            _ => AppStrings.monitorFirmwareUpdateFailureGeneric,
        };

        /// <summary>
        /// The generated CloseCommand always calls DismissResult on the service before Dismiss on
        /// the wizard.
        /// </summary>
        [RelayCommand]
        private void Close()
        {
            firmwareUpdateService_.DismissResult();
            wizardManager_.Dismiss();
        }
    }

    /// <summary>
    /// 更新完了画面のグリッド行 ViewModel
    /// </summary>
    public partial class MonitorFirmwareUpdateCompleteRowViewModel : ObservableObject
    {
        [ObservableProperty]
        private int no;

        [ObservableProperty]
        private string monitor = string.Empty;

        [ObservableProperty]
        private bool succeeded;

        [ObservableProperty]
        private string newVersion = string.Empty;

        [ObservableProperty]
        private string errorCode = string.Empty;

        /// <summary>
        /// Each value is assigned through its generated property, so every assignment goes through
        /// the property's change notification.
        /// </summary>
        public MonitorFirmwareUpdateCompleteRowViewModel(int no, string monitor, bool succeeded, string newVersion, string errorCode)
        {
            No = no;
            Monitor = monitor;
            Succeeded = succeeded;
            NewVersion = newVersion;
            ErrorCode = errorCode;
        }
    }
}
