namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// Outcome of a read from an update source.
    /// </summary>
    internal enum ReadStatus
    {
        Ok,
        NotFound,
        AccessDenied,
        Timeout,
        Error,
    }
}
