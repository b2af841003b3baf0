/*
 * Read outcome that pairs a status with text and an optional length.
 */
namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal record ReadTextResult(
        ReadStatus Status,
        string Text,
        long? Length);
}
