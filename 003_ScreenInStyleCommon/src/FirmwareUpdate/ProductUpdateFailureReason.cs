/*
 * Categories for why a single product's update failed.
 */
namespace ScreenInStyleCommon.FirmwareUpdate;

public enum ProductUpdateFailureReason
{
    FileAccessError,
    ContentValidationError,
    TargetMonitorNotFound,
    DeviceUpdateError,
    InternalError,
}
