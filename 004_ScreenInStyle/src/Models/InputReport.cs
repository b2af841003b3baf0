/*
 * Parses a two- or three-byte input report into a changed-parameter code and a pressed-key value;
 * any other length throws ArgumentException.
 */
namespace ScreenInStyle.Models
{
    internal record InputReport
    {
        public InputReportChangedParameter Parameters { get; init; }
        public PressedKey PressedKey { get; init; }

        public InputReport(byte[] data)
        {
            if (data.Length != 2 && data.Length != 3)
                throw new System.ArgumentException("Invalid data length for InputReport");

            Parameters = (InputReportChangedParameter)data[0];

            // Three bytes are read little-endian, so {p, 0x34, 0x12} gives key 0x1234.
            if (data.Length >= 3)
                PressedKey = (PressedKey)((data[2] << 8) | data[1]);
            else
                PressedKey = (PressedKey)data[1];
        }
    }
}
