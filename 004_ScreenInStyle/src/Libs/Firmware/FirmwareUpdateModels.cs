/*
 * Plain value types carry firmware update data between the updater and its callers: a device id
 * with its version, a snapshot of transfer progress counts, an applicability verdict and an
 * execution outcome. The two result classes can only be built through their static factories. As a
 * result, a success or a cancellation always has FailureReason.None, stage None and no native
 * error code, while a failure carries its reason and, optionally, the stage and native code.
 */
using ScreenInStyle.Libs.Emerror;
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Libs.Firmware;

internal record struct DeviceVersion(uint DeviceId, uint Version);

internal record struct TransferProgress(
    uint TransferredBlock,
    uint BlockCount,
    uint TransferredBytes,
    uint TotalBytes);

internal sealed class ApplicabilityResult
{
    public ApplicabilityStatus Status { get; }
    /// <summary>
    /// True only for Applicable, so every other status blocks the update, SameVersion included.
    /// </summary>
    public bool CanUpdate => Status == ApplicabilityStatus.Applicable;

    private ApplicabilityResult(ApplicabilityStatus status)
    {
        Status = status;
    }

    public static ApplicabilityResult Create(ApplicabilityStatus status)
    {
        return new ApplicabilityResult(status);
    }
}

internal sealed class ExecutionResult
{
    public ExecutionStatus Status { get; }
    public FailureReason FailureReason { get; }
    public MonitorUpdateErrorStage FailureStage { get; }
    public NativeMethods.EmError? NativeErrorCode { get; }

    private ExecutionResult(
        ExecutionStatus status,
        FailureReason failureReason,
        MonitorUpdateErrorStage failureStage,
        NativeMethods.EmError? nativeErrorCode)
    {
        Status = status;
        FailureReason = failureReason;
        FailureStage = failureStage;
        NativeErrorCode = nativeErrorCode;
    }

    public static ExecutionResult Succeeded()
    {
        return new ExecutionResult(
            ExecutionStatus.Succeeded,
            FailureReason.None,
            MonitorUpdateErrorStage.None,
            null);
    }

    public static ExecutionResult Canceled()
    {
        return new ExecutionResult(
            ExecutionStatus.Canceled,
            FailureReason.None,
            MonitorUpdateErrorStage.None,
            null);
    }

    /// <summary>
    /// Stage defaults to None and the code to null, so callers pass them by name when a failure
    /// came from a specific step or native call.
    /// </summary>
    public static ExecutionResult Failed(
        FailureReason failureReason,
        NativeMethods.EmError? nativeErrorCode = null,
        MonitorUpdateErrorStage failureStage = MonitorUpdateErrorStage.None)
    {
        return new ExecutionResult(
            ExecutionStatus.Failed,
            failureReason,
            failureStage,
            nativeErrorCode);
    }
}
