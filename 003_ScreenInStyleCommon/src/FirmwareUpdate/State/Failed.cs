/*
 * Failure state with the product, a reason category and optional detail.
 */
namespace ScreenInStyleCommon.FirmwareUpdate.State;

public record Failed(string ProductCode, ProductUpdateFailureReason FailureReason, string? Detail = null) : FirmwareUpdateState;
