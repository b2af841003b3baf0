using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ScreenInStyleCommon.FirmwareUpdate.State;

namespace ScreenInStyleCommon.FirmwareUpdate;

/// <summary>
/// モニタFW更新の全体シーケンスを担うサービス。
/// <para>
/// 起動時に最新チェックを1回だけ実行し、結果を状態として公開する。
/// </para>
/// </summary>
public interface IFirmwareUpdateService
{
    /// <summary>
    /// <see cref="FirmwareUpdateState"/>に変更がある場合に通知される。
    /// </summary>
    event EventHandler<FirmwareUpdateState> StateChanged;

    /// <summary>
    /// 現在の全体状態。
    /// </summary>
    FirmwareUpdateState CurrentState { get; }

    /// <summary>
    /// 製品ごとの現在の状態リストを取得する。
    /// </summary>
    /// <returns>製品ごとの状態リスト。</returns>
    IReadOnlyList<ProductUpdateInfo> GetProductStates();

    /// <summary>
    /// 最後に更新チェックを行った日時（UTC）を取得する。
    /// </summary>
    /// <returns>最後に更新チェックを行った日時（UTC）。未チェックの場合は <c>null</c>。</returns>
    DateTime? GetLatestCheckAtUtc();

    /// <summary>
    /// 更新チェックを要求する。<br />
    /// 起動時の自動チェック、または <see cref="CurrentState"/> が <c>Failed</c> の場合の手動リトライで呼ばれる想定。
    /// </summary>
    Task RequestCheck();

    /// <summary>
    /// 指定製品の更新を開始する。
    /// </summary>
    /// <param name="productCode">実行対象の製品コード。</param>
    Task StartUpdate(string productCode);

    /// <summary>
    /// 実行フローから指定製品を「見送り（この回は実行しない）」と扱う。
    /// </summary>
    /// <param name="productCode">見送り対象の製品コード。</param>
    void SnoozeUpdate(string productCode);

    /// <summary>
    /// <c>Completed</c> の結果表示を閉じ、次回チェックまで <see cref="Idle"/> に戻る。
    /// </summary>
    void DismissResult();
}
