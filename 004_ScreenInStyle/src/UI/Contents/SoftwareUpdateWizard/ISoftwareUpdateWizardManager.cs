namespace ScreenInStyle.UI.Contents.SoftwareUpdateWizard;

/// <summary>
/// ソフトウェアアップデートのウィザード画面を管理する
/// </summary>
public interface ISoftwareUpdateWizardManager
{
    bool IsWizardActive { get; }

    void Start();

    void Dismiss();

    void ActivateWizard();
}
