using System.Collections.Generic;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// Per-product check state kept across restarts, keyed by product code.
    /// </summary>
    internal interface IFirmwareUpdateStateStore
    {
        ProductCheckState Load(string productCode);

        void Save(string productCode, ProductCheckState state);

        IReadOnlyList<(string ProductCode, ProductCheckState State)> LoadAll();
    }
}
