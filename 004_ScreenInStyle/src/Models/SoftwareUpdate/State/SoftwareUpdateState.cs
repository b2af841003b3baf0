/*
 * Data-free records marking update states as SoftwareUpdateState subtypes.
 */
namespace ScreenInStyle.Models.SoftwareUpdate.State
{
    public record Idle : SoftwareUpdateState
    {
    }

    public record Checking : SoftwareUpdateState
    {
    }

    public record NoUpdateAvailable : SoftwareUpdateState
    {
    }
}
