/*
 * Reads update files from a root UNC share and returns status-carrying results instead of throwing
 * for common failures. Both read methods first pass the relative path through ResolvePath, which
 * keeps it under the root, then open the file read-only with shared read access. ReadTextAsync
 * reads the whole file as text, racing the read against cancellation. OpenReadAsync returns the
 * open stream for the caller to read and dispose. Exceptions are mapped to a ReadStatus by
 * MapException, and each failure except NotFound is logged.
 */
using log4net;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// SMB/UNC共有経由で更新ソースにアクセスする実装。
    /// rootPath配下のrelativePathを走査・解決し、UNC root直下の任意パス参照を防ぐ。キャンセル・パス走査防止・例外メッセージの安定分類を伴う
    /// </summary>
    internal class SmbUpdateSource : IUpdateSource
    {
        private readonly string _rootPath;

        public SmbUpdateSource(string rootPath)
        {
            // A null root is rejected at construction; ResolvePath depends on a non-null
            // _rootPath.
            _rootPath = rootPath ?? throw new ArgumentNullException(nameof(rootPath));
        }

        public async Task<ReadTextResult> ReadTextAsync(string relativePath, CancellationToken cancellationToken)
        {
            try
            {
                // パス走査防止
                string path = ResolvePath(relativePath);

                cancellationToken.ThrowIfCancellationRequested();

                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true))
                using (var reader = new StreamReader(fs))
                {
                    // Task.Delay with an infinite timeout completes only when the token is
                    // cancelled, so WhenAny returns whichever comes first, the read or the
                    // cancellation.
                    var cancellationTask = Task.Delay(Timeout.Infinite, cancellationToken);
                    // The length is taken from the open stream before reading and returned as the
                    // result's size.
                    long length = fs.Length;
                    var readTask = reader.ReadToEndAsync();
                    var completedTask = await Task.WhenAny(readTask, cancellationTask);

                    if (completedTask == cancellationTask)
                    {
                        throw new OperationCanceledException(cancellationToken);
                    }

                    string text = await readTask;
                    return new ReadTextResult(ReadStatus.Ok, text, length);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether before opening or during the read, becomes a Timeout
                // result with no text and zero length.
                return new ReadTextResult(ReadStatus.Timeout, null, 0);
            }
            catch (Exception ex)
            {
                var status = MapException(ex);
                // Only the file name goes into the log message, not the full relative path.
                LogFailureIfNeeded($"ReadTextAsync failed: {Path.GetFileName(relativePath)}", status, ex);
                return new ReadTextResult(status, null, 0);
            }
        }

        public Task<ReadBinaryResult> OpenReadAsync(string relativePath, CancellationToken cancellationToken)
        {
            try
            {
                // パス走査防止
                string path = ResolvePath(relativePath);

                cancellationToken.ThrowIfCancellationRequested();

                // The stream is not disposed here; on an Ok result the caller owns it.
                var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true);
                return Task.FromResult(new ReadBinaryResult(ReadStatus.Ok, fs, fs.Length));
            }
            catch (OperationCanceledException)
            {
                // Unlike ReadTextAsync, this method rethrows cancellation to the caller instead of
                // turning it into a status.
                throw;
            }
            catch (Exception ex)
            {
                var status = MapException(ex);
                LogFailureIfNeeded($"OpenReadAsync failed: {Path.GetFileName(relativePath)}", status, ex);
                return Task.FromResult(new ReadBinaryResult(status, null, 0));
            }
        }

        /// <summary>
        /// <paramref name="relativePath"/>をrootPath配下に安全に解決する。
        /// UNC root直下の任意パスへの参照を防ぐため、空文字列・相対パス走査・ルート外への参照を全て拒否する
        /// </summary>
        private string ResolvePath(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentException("relativePath is empty.");
            }

            // Any ".." substring is rejected, even inside a name such as "a..b", before a path is
            // built.
            if (relativePath.Contains(".."))
            {
                throw new ArgumentException("Path traversal is not allowed.");
            }

            if (Path.IsPathRooted(relativePath))
            {
                throw new ArgumentException("Absolute path is not allowed.");
            }

            string combined = Path.GetFullPath(Path.Combine(_rootPath, relativePath));
            // A separator is added before normalizing so the prefix check is exact: with root
            // \\srv\fw, "x.bin" resolves to \\srv\fw\x.bin and passes, while a path under
            // \\srv\fw2 does not start with \\srv\fw\ and is rejected.
            string normalizedRoot = Path.GetFullPath(_rootPath + Path.DirectorySeparatorChar);

            if (!combined.StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Path traversal is not allowed.");
            }

            return combined;
        }

        private static ReadStatus MapException(Exception ex)
        {
            // Order matters: FileNotFoundException and DirectoryNotFoundException derive from
            // IOException, so they must be matched before the IOException arm or they would map to
            // Error.
            return ex switch
            {
                FileNotFoundException or DirectoryNotFoundException => ReadStatus.NotFound,
                UnauthorizedAccessException => ReadStatus.AccessDenied,
                TimeoutException => ReadStatus.Timeout,
                IOException => ReadStatus.Error,
                ArgumentException => ReadStatus.Error,
                _ => ReadStatus.Error,
            };
        }

        private static void LogFailureIfNeeded(string message, ReadStatus status, Exception ex)
        {
            // A missing file is treated as an expected outcome and not logged; every other status
            // is logged as a warning with its exception.
            if (status == ReadStatus.NotFound)
            {
                return;
            }

            Logger.Warn(message, ex);
        }

        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(SmbUpdateSource));
    }
}
