/*
 * Supplies the real current UTC time through IClock.
 */
using System;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal class SystemClock : IClock
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
