/*
 * Update states that carry data: a package path waiting to install, or an error message.
 */
namespace ScreenInStyleCommon.SoftwareUpdate.State;
public record WaittingForInstall(string PackagePath) : SoftwareUpdateState;
public record Failed(string ErrorMessage) : SoftwareUpdateState;
