using System;
using System.Threading;
using System.Threading.Tasks;
using ScreenInStyle.Libs.Emerror;

namespace ScreenInStyle.Libs.Firmware;

/// <summary>
/// A monitor as the firmware library sees it: its HID handle plus the serial and product that
/// find it again after a reboot.
/// </summary>
internal readonly record struct MonitorHandle(string Serial, string Product, IntPtr Handle);

/// <summary>
/// Finds the monitor again once it has rebooted into the new firmware; null when it did not
/// come back.
/// </summary>
internal delegate Task<MonitorHandle?> ResolveMonitorAfterReboot(string serial, string product, CancellationToken cancellationToken);

internal enum DeviceIdKind
{
    All = 0,
    Display = 1,
}

[Flags]
internal enum TransferOptions
{
    None = 0,
}

internal enum EfwFileCheckStatus
{
    Ok = 0,
    UnsupportedProduct = 1,
    UnsupportedVersion = 2,
    SameVersion = 3,
    UnsupportedEfwFileVersion = 4,
}

internal enum ApplicabilityStatus
{
    Applicable,
    MonitorNotSupported,
    EfwLoadFailed,
    UnsupportedProduct,
    UnsupportedVersion,
    SameVersion,
    UnsupportedEfwFileVersion,
}

internal enum ExecutionStatus
{
    Succeeded,
    Canceled,
    Failed,
}

internal enum FailureReason
{
    None,
    MonitorNotSupported,
    EfwLoadFailed,
    ApplicabilityMismatch,
    NativeError,
    ReconnectTimeout,
}

/// <summary>
/// A firmware library call that did not return EM_SUCCESS.
/// </summary>
internal sealed class FirmwareUpdateException : Exception
{
    public NativeMethods.EmError ErrorCode { get; }

    public FirmwareUpdateException(NativeMethods.EmError errorCode, string message) : base(message)
    {
        ErrorCode = errorCode;
    }
}
