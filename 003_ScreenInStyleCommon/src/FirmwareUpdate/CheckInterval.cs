namespace ScreenInStyleCommon.FirmwareUpdate;

/// <summary>
/// None means no periodic check.
/// </summary>
public enum CheckInterval
{
    None,
    Daily,
    Weekly,
}
