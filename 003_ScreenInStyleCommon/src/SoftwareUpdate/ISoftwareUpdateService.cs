using System;
using System.Threading;
using System.Threading.Tasks;
using ScreenInStyleCommon.SoftwareUpdate.State;

namespace ScreenInStyleCommon.SoftwareUpdate;

/// <summary>
/// Sequence is CheckUpdate, then DownloadPackage, then InstallPackage; each step relies on the
/// state left by the previous one.
/// </summary>
public interface ISoftwareUpdateService
{
    /// <summary>
    /// <see cref="ScreenInStyleCommon.SoftwareUpdate.State.SoftwareUpdateState"/>に変更がある場合に通知される。
    /// </summary>
    event EventHandler<SoftwareUpdateState> StateChanged;

    /// <summary>
    /// Current <see cref="SoftwareUpdateState" />.
    /// </summary>
    SoftwareUpdateState CurrentState { get; }

    /// <summary>
    /// Check ScreenIn Style update. <br />
    /// It sets the state to <see cref="UpdatePrepared" /> if the update can be applied.<br />
    /// The state remains unchanged if there are no updates available to apply.
    /// </summary>
    Task CheckUpdate();

    /// <summary>
    /// Download the update package.<br />
    /// If successful, the state changes to <see cref="PackagePrepared"/>. 
    /// </summary>
    Task DownloadPackage(CancellationToken cancellation_token);

    /// <summary>
    /// Install the downloaded package.<br />
    /// This method executes the installation process and does not check the results.
    /// </summary>
    /// <exception cref="InvalidOperationException"> Thrown when the current state is not suitable (not <see cref="PackagePrepared"/>) </exception>
    void InstallPackage();

    /// <summary>
    /// Get the package information.
    /// </summary>
    PackageInfo GetUpdatePackageInfo();

    /// <summary>
    /// Launch the update wizard panel.
    /// </summary>
    void StartUpdateWizard();

    /// <summary>
    /// Cancels the transition to the wizard mode.
    /// </summary>
    void CancelUpdateWizard();
}
