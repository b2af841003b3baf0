/*
 * Drives the firmware update progress page for one product: it builds a row per target monitor,
 * starts the update once and turns the update service's state events into bar, text and per-row
 * statuses. Enter subscribes to StateChanged, shows the current state and launches StartUpdate on
 * a pool thread the first time. Each event is posted to the captured synchronization context
 * before ReflectState runs. A Completed or Failed state for this product navigates to the
 * completion page, and Exit only detaches the handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Navigation;
using CommunityToolkit.Mvvm.ComponentModel;
using ScreenInStyle.Models.FirmwareUpdate;
using ScreenInStyle.Views.Pages.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate.State;
using ScreenInStyleCommon.Resources.Strings;

namespace ScreenInStyle.ViewModels.FirmwareUpdate
{
    /// <summary>
    /// モニターファーム更新進捗画面の ViewModel。
    /// </summary>
    public partial class MonitorFirmwareUpdateProgressPageViewModel : ObservableObject
    {
        private readonly NavigationService navigation_;
        private readonly IFirmwareUpdateService firmwareUpdateService_;
        private readonly IMonitorFirmwareUpdateWizardManager wizardManager_;
        /// <summary>
        /// State events may be raised on the pool thread that runs StartUpdate, so updates are
        /// posted through this context before they touch bound properties.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext_;
        private readonly string productCode_;
        /// <summary>
        /// Set by the first Enter and never cleared, so leaving and re-entering the page does not
        /// start a second update.
        /// </summary>
        private bool started_;

        /// <summary>
        /// 対象モニターの更新進捗一覧。
        /// </summary>
        public IReadOnlyList<MonitorFirmwareUpdateProgressRowViewModel> TargetMonitors { get; }

        /// <summary>
        /// 現在の総合進捗率（0-100）。進捗バーの Value にバインドする。
        /// </summary>
        [ObservableProperty]
        private int currentProgress;

        /// <summary>
        /// 進捗率のテキスト表示（例: "35 %"）。
        /// <see cref="CurrentProgress"/> から自動生成される。
        /// </summary>
        [ObservableProperty]
        private string progressPercentage = "0 %";

        /// <summary>
        /// 「n / 総数」形式のモニター進捗テキスト。
        /// </summary>
        [ObservableProperty]
        private string monitorCountText = string.Empty;

        /// <summary>
        /// 現在処理中のモニター名。
        /// </summary>
        [ObservableProperty]
        private string currentMonitor = string.Empty;

        /// <summary>
        /// 現在の処理フェーズの名称。
        /// </summary>
        [ObservableProperty]
        private string currentPhase = string.Empty;

        /// <summary>
        /// 進捗が不定（アニメーション）か。再起動待ちフェーズで true。
        /// </summary>
        [ObservableProperty]
        private bool isProgressIndeterminate;

        /// <summary>
        /// <see cref="MonitorFirmwareUpdateProgressPageViewModel"/> の新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="navigation">画面遷移サービス。</param>
        /// <param name="firmwareUpdateService">更新サービス。</param>
        /// <param name="wizardManager">ウィザードマネージャー。</param>
        /// <param name="synchronizationContext">UI スレッド同期コンテキスト。</param>
        /// <param name="productCode">更新対象商品コード。</param>
        public MonitorFirmwareUpdateProgressPageViewModel(
            NavigationService navigation,
            IFirmwareUpdateService firmwareUpdateService,
            IMonitorFirmwareUpdateWizardManager wizardManager,
            SynchronizationContext synchronizationContext,
            string productCode
        )
        {
            navigation_ = navigation;
            firmwareUpdateService_ = firmwareUpdateService;
            wizardManager_ = wizardManager;
            synchronizationContext_ = synchronizationContext;
            productCode_ = productCode;

            // This lookup is case-sensitive. If no product matches, the page starts with an empty
            // monitor list and ReflectState has no rows to update.
            var product = firmwareUpdateService_
                .GetProductStates()
                .FirstOrDefault(c => string.Equals(c.ProductCode, productCode_, StringComparison.Ordinal));

            // 初期表示として全モニターを Waiting 状態で表示する。
            TargetMonitors = new ReadOnlyCollection<MonitorFirmwareUpdateProgressRowViewModel>(
                (product?.TargetMonitors ?? new List<MonitorUpdateTarget>()).Select(m => new MonitorFirmwareUpdateProgressRowViewModel
                {
                    No = m.No,
                    Monitor = m.Monitor.DisplayName,
                    StatusText = AppStrings.monitorFirmwareUpdateProgressStatusWaiting,
                    Status = MonitorProgressStatus.Waiting,
                }).ToList());
        }

        /// <summary>
        /// 進捗画面を有効化する。
        /// </summary>
        public void Enter()
        {
            // Subscribing before reading CurrentState means a change raised between the two is
            // still delivered as an event and not lost.
            firmwareUpdateService_.StateChanged += OnStateChanged;
            // Shows the latest state at once, so re-entering mid-update does not display the
            // initial Waiting rows.
            ReflectState(firmwareUpdateService_.CurrentState);

            if (!started_)
            {
                started_ = true;
                // The update runs off the calling thread and the returned task is discarded;
                // progress reaches this page only through StateChanged.
                _ = Task.Run(() => firmwareUpdateService_.StartUpdate(productCode_));
            }
        }

        /// <summary>
        /// 進捗画面を無効化する。
        /// </summary>
        public void Exit()
        {
            // Only detaches the handler; the update keeps running and started_ stays set.
            firmwareUpdateService_.StateChanged -= OnStateChanged;
        }

        /// <summary>
        /// Hook generated for the CurrentProgress property, keeping the text in step with the bar,
        /// e.g. 35 becomes "35 %".
        /// </summary>
        partial void OnCurrentProgressChanged(int value)
        {
            ProgressPercentage = string.Format("{0} %", value);
        }

        private void OnStateChanged(object? sender, FirmwareUpdateState state)
        {
            // Post queues ReflectState on the captured context without waiting for it. The lambda
            // captures the state object, so each event is shown with its own snapshot.
            synchronizationContext_.Post(
                _ => ReflectState(state),
                null
            );
        }

        private void ReflectState(FirmwareUpdateState state)
        {
            // Each case acts only when the product code matches this page's ignoring case; states
            // for other products, and any other state type, leave the page unchanged.
            switch (state)
            {
                case Updating updating when string.Equals(updating.ProductCode, productCode_, StringComparison.OrdinalIgnoreCase):
                    {
                        var progress = updating.Progress;
                        var current = progress.Current;
                        // A null TransferPercent keeps the previous value, so the bar does not
                        // fall back to zero in phases that report no percentage.
                        CurrentProgress = current.TransferPercent ?? CurrentProgress;
                        CurrentMonitor = current.Monitor.DisplayName;
                        CurrentPhase = PhaseToString(current.Phase);
                        // Only the reboot wait switches the bar to indeterminate; any other phase
                        // turns it back off.
                        IsProgressIndeterminate = current.Phase == UpdatePhase.WaitingForReboot;
                        // MonitorIndex is zero-based, e.g. index 1 of 3 monitors shows "2 / 3".
                        MonitorCountText = $"{current.MonitorIndex + 1} / {progress.TotalMonitors}";

                        var results = progress.CompletedResults;
                        // Rows are compared with MonitorIndex by list position but matched to
                        // results by No. With CompletedResults null, index 2 and four rows give
                        // Completed, Completed, Updating, Waiting. With results present, a row
                        // before the index that has no result matches neither branch below and
                        // keeps its previous status.
                        for (var i = 0; i < TargetMonitors.Count; i++)
                        {
                            if (results is not null)
                            {
                                var result = results.FirstOrDefault(r => r.No == TargetMonitors[i].No);
                                if (result is not null)
                                {
                                    TargetMonitors[i].Status = result.Succeeded
                                        ? MonitorProgressStatus.Completed
                                        : MonitorProgressStatus.Failed;
                                    TargetMonitors[i].StatusText = result.Succeeded
                                        ? AppStrings.monitorFirmwareUpdateProgressStatusCompleted
                                        : AppStrings.monitorFirmwareUpdateProgressStatusFailed;
                                    // Skips the index checks, so a row that already has a result
                                    // is never shown as Updating or Waiting.
                                    continue;
                                }
                            }
                            else if (i < current.MonitorIndex)
                            {
                                TargetMonitors[i].Status = MonitorProgressStatus.Completed;
                                TargetMonitors[i].StatusText = AppStrings.monitorFirmwareUpdateProgressStatusCompleted;
                                continue;
                            }

                            if (i == current.MonitorIndex)
                            {
                                TargetMonitors[i].Status = MonitorProgressStatus.Updating;
                                TargetMonitors[i].StatusText = AppStrings.monitorFirmwareUpdateProgressStatusUpdating;
                            }
                            else if (i > current.MonitorIndex)
                            {
                                TargetMonitors[i].Status = MonitorProgressStatus.Waiting;
                                TargetMonitors[i].StatusText = AppStrings.monitorFirmwareUpdateProgressStatusWaiting;
                            }
                        }
                        break;
                    }

                case Completed completed when string.Equals(completed.ProductCode, productCode_, StringComparison.OrdinalIgnoreCase):
                    {
                        IsProgressIndeterminate = false;
                        // Forces the bar to 100 whether or not the last Updating state reported
                        // it.
                        CurrentProgress = 100;
                        foreach (var detail in completed.Result.Details)
                        {
                            // Rows with no matching detail keep whatever status they last had.
                            var row = TargetMonitors.FirstOrDefault(r => r.No == detail.No);
                            if (row is not null)
                            {
                                if (detail.Succeeded)
                                {
                                    row.Status = MonitorProgressStatus.Completed;
                                    row.StatusText = AppStrings.monitorFirmwareUpdateProgressStatusCompleted;
                                }
                                else
                                {
                                    row.Status = MonitorProgressStatus.Failed;
                                    row.StatusText = AppStrings.monitorFirmwareUpdateProgressStatusFailed;
                                }
                            }
                        }
                        // Navigates to the completion page with this page's product code, update
                        // service and wizard manager.
                        navigation_.Navigate(new MonitorFirmwareUpdateCompletePage(productCode_, firmwareUpdateService_, wizardManager_));
                        break;
                    }

                case Failed failed when string.Equals(failed.ProductCode, productCode_, StringComparison.OrdinalIgnoreCase):
                    {
                        IsProgressIndeterminate = false;
                        // Failure leaves the rows and the bar as last reported and goes to the
                        // same completion page as success.
                        navigation_.Navigate(new MonitorFirmwareUpdateCompletePage(productCode_, firmwareUpdateService_, wizardManager_));
                        break;
                    }
            }
        }

        private static string PhaseToString(UpdatePhase phase)
        {
            // Phases without a localized string fall back to the enum member name.
            return phase switch
            {
                UpdatePhase.Transferring => AppStrings.monitorFirmwareUpdatePhaseTransferring,
                UpdatePhase.WaitingForReboot => AppStrings.monitorFirmwareUpdatePhaseWaitingForReboot,
                UpdatePhase.Verifying => AppStrings.monitorFirmwareUpdatePhaseVerifying,
                _ => phase.ToString(),
            };
        }
    }
}
