/*
 * Chooses the update source for a root location: only strings starting with two backslashes (UNC
 * paths) get an SmbUpdateSource, and null or any other form throws NotSupportedException.
 */
using System;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// URIスキームに応じて適切なIUpdateSourceを返すファクトリの実装
    /// </summary>
    internal class UpdateSourceFactory : IUpdateSourceFactory
    {
        /// <summary>
        /// <paramref name="rootUri"/>がUNCパスであればSMB実装を返す。
        /// それ以外のスキームには対応しない
        /// </summary>
        public IUpdateSource Create(string rootUri)
        {
            if (rootUri != null && rootUri.StartsWith(@"\\"))
            {
                return new SmbUpdateSource(rootUri);
            }

            throw new NotSupportedException($"Unsupported URI scheme: {rootUri}");
        }
    }
}
