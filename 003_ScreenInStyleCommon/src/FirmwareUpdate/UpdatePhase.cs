/*
 * Stages of an update: transfer, waiting for reboot, then verification.
 */
namespace ScreenInStyleCommon.FirmwareUpdate;

public enum UpdatePhase
{
    Transferring,
    WaitingForReboot,
    Verifying,
}
