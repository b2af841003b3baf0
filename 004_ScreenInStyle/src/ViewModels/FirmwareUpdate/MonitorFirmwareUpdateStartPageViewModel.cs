/*
 * Builds the start page of the monitor firmware update wizard for one product. It shows a row per
 * target monitor with its current and target version, plus an optional estimate of the total
 * update time. The product is looked up once in the constructor from the update service's product
 * states, so the list and the estimate are fixed from then on. The Update command only navigates
 * to the progress page and does not call StartUpdate itself. The Later command snoozes this
 * product's update and closes the wizard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Navigation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.Models.FirmwareUpdate;
using ScreenInStyle.Views.Pages.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;
using ScreenInStyleCommon.Resources.Strings;

namespace ScreenInStyle.ViewModels.FirmwareUpdate
{
    /// <summary>
    /// モニターファーム更新開始画面の表示行 ViewModel。
    /// </summary>
    public partial class MonitorFirmwareUpdateStartRowViewModel : ObservableObject
    {
        /// <summary>
        /// モニター番号。
        /// </summary>
        [ObservableProperty]
        private int no = 0;

        /// <summary>
        /// モニター名。
        /// </summary>
        [ObservableProperty]
        private string monitor = string.Empty;

        /// <summary>
        /// 現行バージョン。
        /// </summary>
        [ObservableProperty]
        private string currentVersion = string.Empty;

        /// <summary>
        /// 更新予定バージョン。
        /// </summary>
        [ObservableProperty]
        private string targetVersion = string.Empty;

        /// <summary>
        /// <see cref="MonitorFirmwareUpdateStartRowViewModel"/> の新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="no">モニター番号。</param>
        /// <param name="monitor">モニター名。</param>
        /// <param name="currentVersion">現行バージョン。</param>
        /// <param name="targetVersion">更新予定バージョン。</param>
        public MonitorFirmwareUpdateStartRowViewModel(int no, string monitor, string currentVersion, string targetVersion)
        {
            No = no;
            Monitor = monitor;
            CurrentVersion = currentVersion;
            TargetVersion = targetVersion;
        }
    }

    /// <summary>
    /// モニターファーム更新開始画面の ViewModel。
    /// </summary>
    public partial class MonitorFirmwareUpdateStartPageViewModel : ObservableObject
    {
        private readonly NavigationService navigation_;
        private readonly IFirmwareUpdateService firmwareUpdateService_;
        private readonly IMonitorFirmwareUpdateWizardManager wizardManager_;
        private readonly string productCode_;

        /// <summary>
        /// 予定バージョン。
        /// </summary>
        [ObservableProperty]
        private string targetVersion = string.Empty;

        /// <summary>
        /// 見積もり全体所要時間の表示テキスト。
        /// </summary>
        public string EstimatedTotalUpdateTimeText { get; }

        /// <summary>
        /// 見積もり全体所要時間を表示できるか。
        /// </summary>
        public bool HasEstimatedTotalUpdateTime => !string.IsNullOrEmpty(EstimatedTotalUpdateTimeText);

        /// <summary>
        /// 更新対象モニター一覧。
        /// </summary>
        public IReadOnlyList<MonitorFirmwareUpdateStartRowViewModel> TargetMonitors { get; }

        /// <summary>
        /// <see cref="MonitorFirmwareUpdateStartPageViewModel"/> の新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="navigation">画面遷移サービス。</param>
        /// <param name="firmwareUpdateService">更新サービス。</param>
        /// <param name="wizardManager">ウィザードマネージャー。</param>
        /// <param name="productCode">更新対象商品コード。</param>
        public MonitorFirmwareUpdateStartPageViewModel(
            NavigationService navigation,
            IFirmwareUpdateService firmwareUpdateService,
            IMonitorFirmwareUpdateWizardManager wizardManager,
            string productCode
        )
        {
            navigation_ = navigation;
            firmwareUpdateService_ = firmwareUpdateService;
            wizardManager_ = wizardManager;
            productCode_ = productCode;

            // This lookup is case-sensitive. With no match, the version is empty, the list has no
            // rows and no estimate is shown.
            var product = firmwareUpdateService_
                .GetProductStates()
                .FirstOrDefault(candidate => string.Equals(candidate.ProductCode, productCode_, StringComparison.Ordinal));
            // This must be set before the rows are built, because ToList runs the Select at once
            // and each row copies the product-wide TargetVersion at that moment.
            TargetVersion = product?.NewVersion ?? string.Empty;
            TargetMonitors = new ReadOnlyCollection<MonitorFirmwareUpdateStartRowViewModel>(
                (product?.TargetMonitors ?? new List<MonitorUpdateTarget>()).Select(monitor => new MonitorFirmwareUpdateStartRowViewModel(
                    monitor.No,
                    monitor.Monitor.DisplayName,
                    monitor.CurrentVersion,
                    TargetVersion)).ToList());
            // A missing product passes null and 0, and either one makes the text empty.
            EstimatedTotalUpdateTimeText = BuildEstimatedTotalUpdateTimeText(
                product?.EstimatedUpdateTimePerMonitor,
                product?.TargetMonitors.Count ?? 0);
        }

        /// <summary>
        /// 更新開始処理を行う。
        /// </summary>
        [RelayCommand]
        private void Update()
        {
            // The progress page receives the same navigation service, update service, wizard
            // manager and product code.
            navigation_.Navigate(new MonitorFirmwareUpdateProgressPage(navigation_, firmwareUpdateService_, wizardManager_, productCode_));
        }

        /// <summary>
        /// 更新を後回しにしてウィザードを閉じる。
        /// </summary>
        [RelayCommand]
        private void Later()
        {
            // The snooze for this product is recorded before the wizard is dismissed.
            firmwareUpdateService_.SnoozeUpdate(productCode_);
            wizardManager_.Dismiss();
        }

        private static string BuildEstimatedTotalUpdateTimeText(TimeSpan? estimatedUpdateTimePerMonitor, int monitorCount)
        {
            // Returning empty makes HasEstimatedTotalUpdateTime false, hiding the estimate when
            // there is no per-monitor time or no monitors.
            if (!estimatedUpdateTimePerMonitor.HasValue || monitorCount <= 0)
            {
                return string.Empty;
            }

            // The checked context makes a tick product too large for long throw OverflowException
            // instead of wrapping around.
            var estimatedTotal = TimeSpan.FromTicks(checked(estimatedUpdateTimePerMonitor.Value.Ticks * monitorCount));
            // Rounds up to whole minutes with a floor of one. For example, 90 s × 3 monitors = 270
            // s = 4.5 min shows 5, while 10 s × 1 is about 0.17 min and shows 1.
            var minutes = Math.Max(1, (int)Math.Ceiling(estimatedTotal.TotalMinutes));
            // The minute count is formatted into the localized template using the current culture.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, AppStrings.monitorFirmwareUpdateApproxMinutes, minutes);
        }
    }
}
