using System.Threading;
using System.Threading.Tasks;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// Read access to the files below the update source root; paths are relative to that root.
    /// </summary>
    internal interface IUpdateSource
    {
        Task<ReadTextResult> ReadTextAsync(string relativePath, CancellationToken cancellationToken);

        Task<ReadBinaryResult> OpenReadAsync(string relativePath, CancellationToken cancellationToken);
    }
}
