namespace ScreenInStyle.ViewModels.FirmwareUpdate
{
    /// <summary>
    /// Status of one row on the firmware update progress page.
    /// </summary>
    public enum MonitorProgressStatus
    {
        Waiting,
        Updating,
        Completed,
        Failed,
    }
}
