namespace ScreenInStyle.Models.SoftwareUpdate;

/// <summary>
/// Opens and closes the software update wizard.
/// </summary>
public interface ISoftwareUpdateWizardManager
{
    bool IsWizardActive { get; }

    void Start();

    void Dismiss();
}
