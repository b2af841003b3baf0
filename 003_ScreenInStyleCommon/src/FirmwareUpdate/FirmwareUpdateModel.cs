/*
 * Defines the records that carry a multi-monitor firmware update, from the targets to per-monitor
 * progress, overall progress, per-monitor results and a final summary. It also provides extension
 * methods that turn error enums into fixed display code strings. MonitorProgress reports one
 * monitor's phase and optional transfer percent, and UpdateProgress wraps it with the total
 * monitor count and any results finished so far. Each MonitorResult holds an optional
 * MonitorUpdateError, and UpdateResultSummary collects those results with an overall outcome.
 * CompletedResults, NativeErrorCode and Detail are null when omitted, not empty, so readers must
 * check for null.
 */
namespace ScreenInStyleCommon.FirmwareUpdate
{
    /// <summary>
    ///     アップデート対象モニターを表すレコード
    /// </summary>
    /// <param name="No">アップデート対象モニターのインデックス(機器情報取得時の0始まりの(No.-1))</param>
    /// <param name="Monitor">アップデート対象モニターのキー情報</param>
    /// <param name="CurrentVersion">現在のモニターファームウェアのバージョン</param>
    public record MonitorUpdateTarget(
        int No,
        MonitorKey Monitor,
        string CurrentVersion);

    /// <summary>
    ///     モニター単位の進行状態を表すレコード
    /// </summary>
    /// <param name="MonitorIndex">アップデート対象モニターのインデックス</param>
    /// <param name="Monitor">アップデート対象モニターのキー情報</param>
    /// <param name="Phase">アップデート処理のフェーズ</param>
    /// <param name="TransferPercent">ファームウェア転送中のパーセンテージ(フェーズが進捗表示対象でない場合はnull)</param>
    public record MonitorProgress(
        int MonitorIndex,
        MonitorKey Monitor,
        UpdatePhase Phase,
        int? TransferPercent);

    /// <summary>
    ///     アップデート全体の進行状態を表すレコード
    /// </summary>
    /// <param name="TotalMonitors">アップデート対象モニターの総数</param>
    /// <param name="Current">現在のアップデート処理の進行状態</param>
    /// <param name="CompletedResults">完了した各モニターのアップデート結果</param>
    public record UpdateProgress(
        int TotalMonitors,
        MonitorProgress Current,
        Types.ValueList<MonitorResult> CompletedResults = null)
    {
        /// <summary>
        /// Reads straight through Current, so an UpdateProgress built with a null Current throws
        /// NullReferenceException when this is read.
        /// </summary>
        public int CurrentMonitorIndex => Current.MonitorIndex;
    }

    /// <summary>
    ///     アップデート結果概要を表すレコード
    /// </summary>
    /// <param name="NewVersion">ファームウェアの新バージョン</param>
    /// <param name="Overall">全体結果</param>
    /// <param name="Details">対象モニター別のアップデート結果</param>
    public record UpdateResultSummary(
        string NewVersion,
        OverallResult Overall,
        Types.ValueList<MonitorResult> Details);

    /// <summary>
    ///     MonitorUpdateErrorCode の表示コード変換
    /// </summary>
    public static class MonitorUpdateErrorCodeExtensions
    {
        /// <summary>
        ///     表示用エラーコードに変換する
        /// </summary>
        public static string ToDisplayCode(this MonitorUpdateErrorCode code) => code switch
        {
            MonitorUpdateErrorCode.MonitorUnavailable => "FWU-MON-001",
            MonitorUpdateErrorCode.MonitorNotSupported => "FWU-MON-002",
            MonitorUpdateErrorCode.PackageLoadFailed => "FWU-PKG-001",
            MonitorUpdateErrorCode.PackageNotApplicable => "FWU-PKG-002",
            MonitorUpdateErrorCode.DeviceUpdateFailed => "FWU-DEV-001",
            MonitorUpdateErrorCode.ReconnectTimeout => "FWU-DEV-002",
            MonitorUpdateErrorCode.Canceled => "FWU-SYS-001",
            _ => "FWU-SYS-999"
        };
    }

    /// <summary>
    ///     アップデート失敗の詳細を表すレコード
    /// </summary>
    /// <param name="Code">失敗種別</param>
    /// <param name="Stage">失敗時の進行過程</param>
    /// <param name="NativeErrorCode">SDK 由来のエラーコード(SDK 呼び出し失敗時のみ)</param>
    /// <param name="Detail">ログ出力用の詳細情報(画面表示には使用しない)</param>
    public record MonitorUpdateError(
        MonitorUpdateErrorCode Code,
        MonitorUpdateErrorStage Stage = MonitorUpdateErrorStage.None,
        uint? NativeErrorCode = null,
        string Detail = null);

    /// <summary>
    ///     モニター単位のアップデート結果を表すレコード
    /// </summary>
    /// <param name="No">アップデート対象モニターのインデックス</param>
    /// <param name="Monitor">アップデート対象モニターのキー情報</param>
    /// <param name="Error">失敗の場合のエラー詳細(成功の場合はnull)</param>
    public record MonitorResult(
        int No,
        MonitorKey Monitor,
        MonitorUpdateError Error = null)
    {
        /// <summary>
        /// Success depends only on Error being null, so every other field is ignored. For example,
        /// new MonitorResult(0, key) reports true. With Error = new
        /// MonitorUpdateError(MonitorUpdateErrorCode.Canceled) it reports false, and that error's
        /// display code is "FWU-SYS-001". An enum value not named in either switch, including an
        /// undefined numeric cast, falls to the discard arm and yields the catch-all "-999" code.
        /// </summary>
        public bool Succeeded => Error == null;
    }

    /// <summary>
    ///     ProductUpdateFailureReason の表示コード変換
    /// </summary>
    public static class ProductUpdateFailureReasonExtensions
    {
        /// <summary>
        ///     表示用エラーコードに変換する
        /// </summary>
        public static string ToDisplayCode(this ProductUpdateFailureReason reason) => reason switch
        {
            ProductUpdateFailureReason.FileAccessError => "FWU-PRD-001",
            ProductUpdateFailureReason.ContentValidationError => "FWU-PRD-002",
            ProductUpdateFailureReason.TargetMonitorNotFound => "FWU-PRD-003",
            ProductUpdateFailureReason.DeviceUpdateError => "FWU-PRD-004",
            _ => "FWU-PRD-999"
        };
    }
}
