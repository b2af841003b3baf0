/*
 * Wraps the native firmware update library behind IUpdater and turns its exceptions and check
 * codes into results or empty lists. Query methods pass the monitor's handle straight through. The
 * display-version methods first fetch display device ids, then open a device profile to turn each
 * version into text. UpdateFirmwareAsync runs a fixed sequence: precheck, transfer, trigger,
 * reconnect after reboot, then verify. It checks the cancellation token between stages and records
 * which stage failed. Native handles for the firmware file and the profile are released through
 * using statements.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ScreenInStyle.Libs.Emerror;
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Libs.Firmware;

internal class Updater : IUpdater
{
    private readonly ILibfwupdate _libfwupdate;

    /// <summary>
    /// The default wiring creates a Libfwupdate instance, while the other overload accepts any
    /// implementation and rejects null.
    /// </summary>
    public Updater() : this(new Libfwupdate())
    {
    }

    public Updater(ILibfwupdate libfwupdate)
    {
        _libfwupdate = libfwupdate ?? throw new ArgumentNullException(nameof(libfwupdate));
    }

    public uint GetLibraryVersion()
    {
        return _libfwupdate.GetLibraryVersion();
    }

    public IReadOnlyList<uint> GetDeviceIds(MonitorHandle monitor, DeviceIdKind kind = DeviceIdKind.All)
    {
        return _libfwupdate.GetDeviceIds(monitor.Handle, kind);
    }

    public IReadOnlyList<DeviceVersion> GetDeviceVersions(
        MonitorHandle monitor,
        IReadOnlyList<uint> deviceIds)
    {
        return _libfwupdate.GetDeviceVersions(monitor.Handle, deviceIds);
    }

    /// <summary>
    /// Returns an empty list without opening a profile when the monitor reports no display devices.
    /// Otherwise, library exceptions from the profile or version calls reach the caller, because
    /// nothing here catches them.
    /// </summary>
    public IReadOnlyList<string> GetDisplayVersionStrings(MonitorHandle monitor)
    {
        var displayDeviceIds = _libfwupdate.GetDeviceIds(monitor.Handle, DeviceIdKind.Display);
        if (displayDeviceIds.Count == 0)
        {
            return Array.Empty<string>();
        }

        // The profile is only needed to format versions and stays open until the strings are
        // built, then is disposed on return.
        using var profile = _libfwupdate.CreateDeviceProfileFromMonitor(monitor.Handle);
        var deviceVersions = _libfwupdate.GetDeviceVersions(monitor.Handle, displayDeviceIds);

        return BuildDisplayVersionStrings(profile, deviceVersions);
    }

    public IReadOnlyList<DeviceVersion> GetDeviceVersionsAfterUpdate(
        MonitorHandle monitor,
        string efwPath,
        IReadOnlyList<uint> deviceIds)
    {
        // Any library failure, including a firmware file that cannot be loaded, yields an empty
        // list rather than an exception.
        try
        {
            using var efwFile = _libfwupdate.CreateEfwFileWithUtf8Path(efwPath);
            return _libfwupdate.GetDeviceVersionsAfterUpdate(monitor.Handle, efwFile, deviceIds);
        }
        catch (FirmwareUpdateException)
        {
            return Array.Empty<DeviceVersion>();
        }
    }

    public IReadOnlyList<string> GetDisplayVersionStringsAfterUpdate(
        MonitorHandle monitor,
        string efwPath)
    {
        // The file is opened before the device id query, so an unloadable file throws even for a
        // monitor with no display devices, and this method has no catch, unlike
        // GetDeviceVersionsAfterUpdate.
        using var efwFile = _libfwupdate.CreateEfwFileWithUtf8Path(efwPath);
        var displayDeviceIds = _libfwupdate.GetDeviceIds(monitor.Handle, DeviceIdKind.Display);
        if (displayDeviceIds.Count == 0)
        {
            return Array.Empty<string>();
        }

        using var profile = _libfwupdate.CreateDeviceProfileFromMonitor(monitor.Handle);
        var deviceVersions = _libfwupdate.GetDeviceVersionsAfterUpdate(
            monitor.Handle,
            efwFile,
            displayDeviceIds);

        return BuildDisplayVersionStrings(profile, deviceVersions);
    }

    public ApplicabilityResult CheckApplicability(MonitorHandle monitor, string efwPath)
    {
        // Support is checked first, so an unsupported monitor reports MonitorNotSupported without
        // loading the file.
        if (!_libfwupdate.MonitorSupportsFirmwareUpdate(monitor.Handle))
        {
            return ApplicabilityResult.Create(ApplicabilityStatus.MonitorNotSupported);
        }

        try
        {
            using var efwFile = _libfwupdate.CreateEfwFileWithUtf8Path(efwPath);
            var status = _libfwupdate.CheckEfwFileMonitor(efwFile, monitor.Handle);
            return ApplicabilityResult.Create(MapApplicability(status));
        }
        catch (FirmwareUpdateException)
        {
            // This catch also covers CheckEfwFileMonitor, so an exception from the check itself is
            // reported as EfwLoadFailed too.
            return ApplicabilityResult.Create(ApplicabilityStatus.EfwLoadFailed);
        }
    }

    public TimeSpan? GetEstimatedUpdateTimePerMonitor(
        MonitorHandle monitor,
        string efwPath,
        TransferOptions options = TransferOptions.None)
    {
        // Every problem collapses to null rather than an exception: an unsupported monitor, a load
        // failure, any check status other than Ok, or a failing estimate call.
        if (!_libfwupdate.MonitorSupportsFirmwareUpdate(monitor.Handle))
        {
            return null;
        }

        try
        {
            using var efwFile = _libfwupdate.CreateEfwFileWithUtf8Path(efwPath);
            var checkStatus = _libfwupdate.CheckEfwFileMonitor(efwFile, monitor.Handle);
            if (checkStatus != EfwFileCheckStatus.Ok)
            {
                return null;
            }

            return _libfwupdate.GetEstimatedTimeForMonitor(monitor.Handle, efwFile, options);
        }
        catch (FirmwareUpdateException)
        {
            return null;
        }
    }

    public async Task<ExecutionResult> UpdateFirmwareAsync(
        MonitorHandle monitor,
        string efwPath,
        IProgress<TransferProgress>? progress,
        ResolveMonitorAfterReboot resolveAfterReboot,
        TransferOptions options = TransferOptions.None,
        CancellationToken cancellationToken = default)
    {
        // An already canceled token returns before any native call is made.
        if (cancellationToken.IsCancellationRequested)
        {
            return ExecutionResult.Canceled();
        }

        if (!_libfwupdate.MonitorSupportsFirmwareUpdate(monitor.Handle))
        {
            return ExecutionResult.Failed(
                FailureReason.MonitorNotSupported,
                failureStage: MonitorUpdateErrorStage.Precheck);
        }

        // The file is opened outside the using block so that a load failure alone maps to
        // EfwLoadFailed at Precheck, while later steps map their own exceptions by stage.
        EfwFileHandle efwFile;
        try
        {
            efwFile = _libfwupdate.CreateEfwFileWithUtf8Path(efwPath);
        }
        catch (FirmwareUpdateException)
        {
            return ExecutionResult.Failed(
                FailureReason.EfwLoadFailed,
                failureStage: MonitorUpdateErrorStage.Precheck);
        }

        using (efwFile)
        {
            // Any non-Ok status, SameVersion included, becomes ApplicabilityMismatch here rather
            // than the finer statuses that MapApplicability gives; an exception from this check is
            // not caught in this method.
            var checkStatus = _libfwupdate.CheckEfwFileMonitor(efwFile, monitor.Handle);
            if (checkStatus != EfwFileCheckStatus.Ok)
            {
                return ExecutionResult.Failed(
                    FailureReason.ApplicabilityMismatch,
                    failureStage: MonitorUpdateErrorStage.Precheck);
            }

            try
            {
                _libfwupdate.TransferFirmwareData(
                    monitor.Handle,
                    efwFile,
                    updateProgress =>
                    {
                        // Each progress snapshot is forwarded, and returning false once
                        // cancellation is requested asks the transfer to stop; an EM_CANCELED
                        // error from it is mapped to Canceled just below.
                        progress?.Report(updateProgress);

                        return !cancellationToken.IsCancellationRequested;
                    });
            }
            catch (FirmwareUpdateException ex) when (ex.ErrorCode == NativeMethods.EmError.EM_CANCELED)
            {
                return ExecutionResult.Canceled();
            }
            catch (FirmwareUpdateException ex)
            {
                return ExecutionResult.Failed(
                    FailureReason.NativeError,
                    ex.ErrorCode,
                    MonitorUpdateErrorStage.Transfer);
            }

            // Checked again before triggering, so a cancellation that arrived as the transfer
            // finished still prevents the trigger.
            if (cancellationToken.IsCancellationRequested)
            {
                return ExecutionResult.Canceled();
            }

            try
            {
                _libfwupdate.TriggerFirmwareUpdate(monitor.Handle);
            }
            catch (FirmwareUpdateException ex)
            {
                return ExecutionResult.Failed(
                    FailureReason.NativeError,
                    ex.ErrorCode,
                    MonitorUpdateErrorStage.Trigger);
            }

            // The monitor is found again by serial and product through the caller's delegate. A
            // result without a value counts as ReconnectTimeout at the Reconnect stage, and
            // verification then uses the new handle, not the original one.
            var resolvedMonitor = await resolveAfterReboot(
                monitor.Serial,
                monitor.Product,
                cancellationToken);
            if (!resolvedMonitor.HasValue)
            {
                return ExecutionResult.Failed(
                    FailureReason.ReconnectTimeout,
                    failureStage: MonitorUpdateErrorStage.Reconnect);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return ExecutionResult.Canceled();
            }

            try
            {
                // Verification checks the reconnected monitor against the same firmware file,
                // which is why efwFile stays open across the await.
                _libfwupdate.CheckFirmwareUpdateFinished(resolvedMonitor.Value.Handle, efwFile);
            }
            catch (FirmwareUpdateException ex) when (ex.ErrorCode == NativeMethods.EmError.EM_CANCELED)
            {
                return ExecutionResult.Canceled();
            }
            catch (FirmwareUpdateException ex)
            {
                return ExecutionResult.Failed(
                    FailureReason.NativeError,
                    ex.ErrorCode,
                    MonitorUpdateErrorStage.Verify);
            }

            // A cancellation that arrives during verification is still reported as Canceled, even
            // though the trigger has already run.
            if (cancellationToken.IsCancellationRequested)
            {
                return ExecutionResult.Canceled();
            }

            return ExecutionResult.Succeeded();
        }
    }

    private static ApplicabilityStatus MapApplicability(EfwFileCheckStatus checkStatus)
    {
        // Check codes outside the listed five fall back to UnsupportedVersion, so an unrecognized
        // code never maps to Applicable.
        return checkStatus switch
        {
            EfwFileCheckStatus.Ok => ApplicabilityStatus.Applicable,
            EfwFileCheckStatus.UnsupportedProduct => ApplicabilityStatus.UnsupportedProduct,
            EfwFileCheckStatus.UnsupportedVersion => ApplicabilityStatus.UnsupportedVersion,
            EfwFileCheckStatus.SameVersion => ApplicabilityStatus.SameVersion,
            EfwFileCheckStatus.UnsupportedEfwFileVersion => ApplicabilityStatus.UnsupportedEfwFileVersion,
            _ => ApplicabilityStatus.UnsupportedVersion
        };
    }

    /// <summary>
    /// Builds one string per device version, in input order. An empty string from the library
    /// throws EM_FAILED with the device id and version, so callers get either a full list or an
    /// exception, never a partial list.
    /// </summary>
    private IReadOnlyList<string> BuildDisplayVersionStrings(
        DeviceProfileHandle profile,
        IReadOnlyList<DeviceVersion> deviceVersions)
    {
        if (deviceVersions.Count == 0)
        {
            return Array.Empty<string>();
        }

        var versionStrings = new List<string>(deviceVersions.Count);
        foreach (var deviceVersion in deviceVersions)
        {
            var versionString = _libfwupdate.GetVersionString(profile, deviceVersion);
            if (string.IsNullOrEmpty(versionString))
            {
                throw new FirmwareUpdateException(
                    NativeMethods.EmError.EM_FAILED,
                    $"Display version string is empty. DeviceId={deviceVersion.DeviceId}, Version={deviceVersion.Version}");
            }

            versionStrings.Add(versionString);
        }

        return versionStrings;
    }
}
