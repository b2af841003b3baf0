using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using ScreenInStyle.Libs.Emerror;

namespace ScreenInStyle.Libs.Firmware;

/// <summary>
/// Loaded firmware package (.efw); closed on Dispose.
/// </summary>
internal sealed class EfwFileHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public EfwFileHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        Libfwupdate.FwuReleaseEfwFile(handle);
        return true;
    }
}

/// <summary>
/// Device profile read from a monitor; it turns raw device versions into display text.
/// </summary>
internal sealed class DeviceProfileHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public DeviceProfileHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        Libfwupdate.FwuReleaseDeviceProfile(handle);
        return true;
    }
}

/// <summary>
/// ILibfwupdate over the native firmware update library (fwupdate64). Monitors are addressed by
/// the HID handle of Libemc EmCtrlGetHIDHandle.
/// </summary>
internal sealed class Libfwupdate : ILibfwupdate
{
    private const string DllName = "fwupdate64";
    private const int VersionStringSize = 256;

    public uint GetLibraryVersion()
    {
        return FwuGetLibraryVersion();
    }

    public IReadOnlyList<uint> GetDeviceIds(IntPtr monitor, DeviceIdKind kind)
    {
        // The first call with no buffer gives the count, the second fills the ids.
        uint count = 0;
        Check(FwuGetDeviceIds(monitor, kind, null, ref count), nameof(FwuGetDeviceIds));
        var ids = new uint[count];
        if (count > 0)
        {
            Check(FwuGetDeviceIds(monitor, kind, ids, ref count), nameof(FwuGetDeviceIds));
        }
        return ids[..(int)Math.Min(count, (uint)ids.Length)];
    }

    public IReadOnlyList<DeviceVersion> GetDeviceVersions(IntPtr monitor, IReadOnlyList<uint> deviceIds)
    {
        uint[] ids = [.. deviceIds];
        var versions = new uint[ids.Length];
        Check(FwuGetDeviceVersions(monitor, ids, (uint)ids.Length, versions), nameof(FwuGetDeviceVersions));
        return ToDeviceVersions(ids, versions);
    }

    public IReadOnlyList<DeviceVersion> GetDeviceVersionsAfterUpdate(IntPtr monitor, EfwFileHandle efwFile, IReadOnlyList<uint> deviceIds)
    {
        uint[] ids = [.. deviceIds];
        var versions = new uint[ids.Length];
        Check(FwuGetDeviceVersionsAfterUpdate(monitor, efwFile, ids, (uint)ids.Length, versions), nameof(FwuGetDeviceVersionsAfterUpdate));
        return ToDeviceVersions(ids, versions);
    }

    public DeviceProfileHandle CreateDeviceProfileFromMonitor(IntPtr monitor)
    {
        Check(FwuCreateDeviceProfileFromMonitor(monitor, out var profile), nameof(FwuCreateDeviceProfileFromMonitor));
        return profile;
    }

    public string GetVersionString(DeviceProfileHandle profile, DeviceVersion deviceVersion)
    {
        var text = new StringBuilder(VersionStringSize);
        uint size = VersionStringSize;
        Check(FwuGetVersionString(profile, deviceVersion.DeviceId, deviceVersion.Version, text, ref size), nameof(FwuGetVersionString));
        return text.ToString();
    }

    public EfwFileHandle CreateEfwFileWithUtf8Path(string path)
    {
        Check(FwuCreateEfwFileWithUtf8Path(path, out var efwFile), nameof(FwuCreateEfwFileWithUtf8Path));
        return efwFile;
    }

    public bool MonitorSupportsFirmwareUpdate(IntPtr monitor)
    {
        return FwuMonitorSupportsFirmwareUpdate(monitor);
    }

    public EfwFileCheckStatus CheckEfwFileMonitor(EfwFileHandle efwFile, IntPtr monitor)
    {
        var status = EfwFileCheckStatus.Ok;
        Check(FwuCheckEfwFileMonitor(efwFile, monitor, ref status), nameof(FwuCheckEfwFileMonitor));
        return status;
    }

    public TimeSpan? GetEstimatedTimeForMonitor(IntPtr monitor, EfwFileHandle efwFile, TransferOptions options)
    {
        uint seconds = 0;
        var error = FwuGetEstimatedTimeForMonitor(monitor, efwFile, options, ref seconds);
        if (error == NativeMethods.EmError.EM_UNSUPPORTED)
        {
            return null;
        }
        Check(error, nameof(FwuGetEstimatedTimeForMonitor));
        return TimeSpan.FromSeconds(seconds);
    }

    public void TransferFirmwareData(IntPtr monitor, EfwFileHandle efwFile, Func<TransferProgress, bool> onProgress)
    {
        TransferCallback callback = (transferredBlock, blockCount, transferredBytes, totalBytes, user) =>
            onProgress(new TransferProgress(transferredBlock, blockCount, transferredBytes, totalBytes));
        Check(FwuTransferFirmwareData(monitor, efwFile, callback, IntPtr.Zero), nameof(FwuTransferFirmwareData));
        GC.KeepAlive(callback);
    }

    public void TriggerFirmwareUpdate(IntPtr monitor)
    {
        Check(FwuTriggerFirmwareUpdate(monitor), nameof(FwuTriggerFirmwareUpdate));
    }

    public void CheckFirmwareUpdateFinished(IntPtr monitor, EfwFileHandle efwFile)
    {
        Check(FwuCheckFirmwareUpdateFinished(monitor, efwFile), nameof(FwuCheckFirmwareUpdateFinished));
    }

    private static void Check(NativeMethods.EmError error, string function)
    {
        if (NativeMethods.EmFAILED(error))
        {
            throw new FirmwareUpdateException(error, $"{function} failed: {error}");
        }
    }

    private static IReadOnlyList<DeviceVersion> ToDeviceVersions(uint[] ids, uint[] versions)
    {
        var result = new DeviceVersion[ids.Length];
        for (int i = 0; i < ids.Length; i++)
        {
            result[i] = new DeviceVersion(ids[i], versions[i]);
        }
        return result;
    }

    /// <summary>
    /// Progress of a transfer; returning false cancels it.
    /// </summary>
    private delegate bool TransferCallback(uint transferredBlock, uint blockCount, uint transferredBytes, uint totalBytes, IntPtr user);

    [DllImport(DllName)]
    private static extern uint FwuGetLibraryVersion();

    /// <summary>
    /// count is the capacity of ids on the way in and the number of ids on the way out.
    /// </summary>
    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuGetDeviceIds(IntPtr monitor, DeviceIdKind kind, [Out] uint[]? ids, ref uint count);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuGetDeviceVersions(IntPtr monitor, uint[] ids, uint count, [Out] uint[] versions);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuGetDeviceVersionsAfterUpdate(IntPtr monitor, EfwFileHandle efwFile, uint[] ids, uint count, [Out] uint[] versions);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuCreateDeviceProfileFromMonitor(IntPtr monitor, out DeviceProfileHandle profile);

    [DllImport(DllName)]
    internal static extern void FwuReleaseDeviceProfile(IntPtr profile);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuGetVersionString(DeviceProfileHandle profile, uint deviceId, uint version, StringBuilder text, ref uint size);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuCreateEfwFileWithUtf8Path([MarshalAs(UnmanagedType.LPUTF8Str)] string path, out EfwFileHandle efwFile);

    [DllImport(DllName)]
    internal static extern void FwuReleaseEfwFile(IntPtr efwFile);

    [DllImport(DllName)]
    private static extern bool FwuMonitorSupportsFirmwareUpdate(IntPtr monitor);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuCheckEfwFileMonitor(EfwFileHandle efwFile, IntPtr monitor, ref EfwFileCheckStatus status);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuGetEstimatedTimeForMonitor(IntPtr monitor, EfwFileHandle efwFile, TransferOptions options, ref uint seconds);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuTransferFirmwareData(IntPtr monitor, EfwFileHandle efwFile, TransferCallback callback, IntPtr user);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuTriggerFirmwareUpdate(IntPtr monitor);

    [DllImport(DllName)]
    private static extern NativeMethods.EmError FwuCheckFirmwareUpdateFinished(IntPtr monitor, EfwFileHandle efwFile);
}
