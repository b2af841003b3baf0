/*
 * In-progress state holding the product code and its current progress.
 */
namespace ScreenInStyleCommon.FirmwareUpdate.State;

public record Updating(string ProductCode, UpdateProgress Progress) : FirmwareUpdateState;
