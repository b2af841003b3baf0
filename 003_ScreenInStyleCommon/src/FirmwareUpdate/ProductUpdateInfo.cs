/*
 * Keys monitors by serial and product, and describes one product's firmware update: new version,
 * snooze flag, target monitors and an optional per-monitor time estimate.
 */
using System;
using ScreenInStyleCommon.FirmwareUpdate.State;
using ScreenInStyleCommon.Types;

namespace ScreenInStyleCommon.FirmwareUpdate;

public record MonitorKey(string Serial, string Product)
{
    /// <summary>
    /// Product first, then the serial in parentheses.
    /// </summary>
    public string DisplayName => $"{Product} ({Serial})";
}

/// <summary>
/// 製品ごとのファームウェア更新情報を表す。
/// 同じ製品に該当するモニターは、全て同じファームウェアに更新されます。
/// </summary>
public record ProductUpdateInfo(
    string ProductCode,
    string NewVersion,
    bool IsSnoozed,
    ValueList<MonitorUpdateTarget> TargetMonitors,
    TimeSpan? EstimatedUpdateTimePerMonitor = null);
