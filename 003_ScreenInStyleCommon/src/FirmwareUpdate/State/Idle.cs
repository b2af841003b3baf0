/*
 * Firmware update state that carries no data of its own.
 */
namespace ScreenInStyleCommon.FirmwareUpdate.State;

public record Idle : FirmwareUpdateState;
