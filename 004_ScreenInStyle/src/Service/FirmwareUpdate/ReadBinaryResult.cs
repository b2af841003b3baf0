/*
 * Read outcome that pairs a status with a stream and an optional length.
 */
using System.IO;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal record ReadBinaryResult(
        ReadStatus Status,
        Stream Stream,
        long? Length);
}
