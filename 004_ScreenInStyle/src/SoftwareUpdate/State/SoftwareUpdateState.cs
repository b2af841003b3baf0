namespace ScreenInStyle.SoftwareUpdate.State;

/// <summary>
/// Software update state (base record)
/// </summary>
public abstract record SoftwareUpdateState;

/// <summary>
/// Idle state
/// </summary>
public record Idle : SoftwareUpdateState;

/// <summary>
/// Checking state
/// </summary>
public record Checking : SoftwareUpdateState;

/// <summary>
/// Downloading state
/// </summary>
/// <param name="Progress">Download progress</param>
public record Downloading(int Progress) : SoftwareUpdateState;

/// <summary>
/// No update is available state
/// </summary>
public record NoUpdateAvailable : SoftwareUpdateState;

/// <summary>
/// New update is available state
/// </summary>
/// <param name="PackageInfo">Package information</param>
public record NewUpdateAvailable(PackageInfo PackageInfo) : SoftwareUpdateState;

/// <summary>
/// Package is downloaded and waiting for installation state
/// </summary>
/// <param name="PackagePath">Package path</param>
public record WaittingForInstall(string PackagePath) : SoftwareUpdateState;

/// <summary>
/// Processing failed and the cause is indicated
/// </summary>
/// <param name="ErrorMessage">Error message</param>
public record Failed(string ErrorMessage) : SoftwareUpdateState;
