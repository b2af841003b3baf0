using System;
using System.Collections.Generic;

namespace ScreenInStyle.Libs.Firmware;

/// <summary>
/// The firmware update library. Every method throws FirmwareUpdateException when the library
/// reports an error.
/// </summary>
internal interface ILibfwupdate
{
    uint GetLibraryVersion();

    IReadOnlyList<uint> GetDeviceIds(IntPtr monitor, DeviceIdKind kind);

    IReadOnlyList<DeviceVersion> GetDeviceVersions(IntPtr monitor, IReadOnlyList<uint> deviceIds);

    /// <summary>
    /// Versions the devices will have once the package is installed.
    /// </summary>
    IReadOnlyList<DeviceVersion> GetDeviceVersionsAfterUpdate(IntPtr monitor, EfwFileHandle efwFile, IReadOnlyList<uint> deviceIds);

    DeviceProfileHandle CreateDeviceProfileFromMonitor(IntPtr monitor);

    string GetVersionString(DeviceProfileHandle profile, DeviceVersion deviceVersion);

    EfwFileHandle CreateEfwFileWithUtf8Path(string path);

    bool MonitorSupportsFirmwareUpdate(IntPtr monitor);

    EfwFileCheckStatus CheckEfwFileMonitor(EfwFileHandle efwFile, IntPtr monitor);

    /// <summary>
    /// Null when the library gives no estimate.
    /// </summary>
    TimeSpan? GetEstimatedTimeForMonitor(IntPtr monitor, EfwFileHandle efwFile, TransferOptions options);

    /// <summary>
    /// onProgress returning false cancels the transfer, which then throws with EM_CANCELED.
    /// </summary>
    void TransferFirmwareData(IntPtr monitor, EfwFileHandle efwFile, Func<TransferProgress, bool> onProgress);

    void TriggerFirmwareUpdate(IntPtr monitor);

    void CheckFirmwareUpdateFinished(IntPtr monitor, EfwFileHandle efwFile);
}
