namespace ScreenInStyle.Models.FirmwareUpdate
{
    /// <summary>
    /// Opens and closes the monitor firmware update wizard.
    /// </summary>
    public interface IMonitorFirmwareUpdateWizardManager
    {
        bool IsWizardActive { get; }

        void Start();

        void Dismiss();
    }
}
