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

public static class CheckIntervalExtensions
{
    /// <summary>
    /// Length of one check interval; None gives TimeSpan.Zero.
    /// </summary>
    public static TimeSpan ToTimeSpan(this CheckInterval interval) => interval switch
    {
        CheckInterval.Daily => TimeSpan.FromDays(1),
        CheckInterval.Weekly => TimeSpan.FromDays(7),
        _ => TimeSpan.Zero,
    };
}
