using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ScreenInStyle.Libs.Firmware;

internal interface IUpdater
{
    IReadOnlyList<uint> GetDeviceIds(MonitorHandle monitor, DeviceIdKind kind = DeviceIdKind.All);

    IReadOnlyList<DeviceVersion> GetDeviceVersions(MonitorHandle monitor, IReadOnlyList<uint> deviceIds);

    IReadOnlyList<string> GetDisplayVersionStrings(MonitorHandle monitor);

    IReadOnlyList<string> GetDisplayVersionStringsAfterUpdate(MonitorHandle monitor, string efwPath);

    TimeSpan? GetEstimatedUpdateTimePerMonitor(MonitorHandle monitor, string efwPath, TransferOptions options = TransferOptions.None);

    Task<ExecutionResult> UpdateFirmwareAsync(
        MonitorHandle monitor,
        string efwPath,
        IProgress<TransferProgress>? progress,
        ResolveMonitorAfterReboot resolveAfterReboot,
        TransferOptions options = TransferOptions.None,
        CancellationToken cancellationToken = default);
}
