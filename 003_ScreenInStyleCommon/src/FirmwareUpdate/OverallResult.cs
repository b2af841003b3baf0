/*
 * Aggregate outcome across product updates: all, some or none succeeded.
 */
namespace ScreenInStyleCommon.FirmwareUpdate;

public enum OverallResult
{
    AllSucceeded,
    PartiallyFailed,
    AllFailed,
}
