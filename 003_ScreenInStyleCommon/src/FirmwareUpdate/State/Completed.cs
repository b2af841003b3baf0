/*
 * Final state naming the product and its update result summary.
 */
namespace ScreenInStyleCommon.FirmwareUpdate.State;

public record Completed(string ProductCode, UpdateResultSummary Result) : FirmwareUpdateState;
