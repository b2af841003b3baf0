/*
 * Abstract base record that every firmware update state record derives from.
 */
namespace ScreenInStyleCommon.FirmwareUpdate.State;

public abstract record FirmwareUpdateState;
