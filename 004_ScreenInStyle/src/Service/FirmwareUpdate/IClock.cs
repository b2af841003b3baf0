using System;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal interface IClock
    {
        DateTime UtcNow { get; }
    }
}
