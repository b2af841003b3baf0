/*
 * Lets only one process hold a named lock by opening /tmp/<lock_name> with an exclusive lock taken
 * at open. Initialize returns true when this process gets the lock and false when another process
 * already holds it. The lock lasts while the descriptor stays open, so Terminate must close it
 * before another instance can start.
 */
using System.Runtime.InteropServices;

namespace ScreenInStyle.Common
{
    internal class SingleInstanceManager
    {
        public SingleInstanceManager(string lock_name)
        {
            lock_name_ = lock_name;
        }

        public bool Initialize()
        {
            return PlatformInitialize();
        }

        public void Terminate()
        {
            PlatformTerminate();
        }

        private bool PlatformInitialize()
        {
            // WindowsやLinuxでは libs:.cs の SingleInstanceManager.cs を使う
            string path = "/tmp/" + lock_name_;
            // O_NONBLOCK makes a held lock fail at once instead of waiting, O_EXLOCK takes the
            // lock as part of open, and O_NOFOLLOW refuses a symbolic link at the path.
            opened_fd_ = NativeMethods.open(path, OpenFlags.O_NONBLOCK | OpenFlags.O_EXLOCK | OpenFlags.O_CREAT | OpenFlags.O_TRUNC | OpenFlags.O_NOFOLLOW, LOCK_FILE_PERMISSION);

            // A positive descriptor means the lock is held. Because open's mode is reduced by the
            // process umask, fchmod then sets 0666 so other users can open the file; a failure
            // there is only logged, and the lock is kept.
            if (opened_fd_ > 0)
            {
                // マルチユーザー対応のために、ユーザー権限を追加する
                if (NativeMethods.fchmod(opened_fd_, LOCK_FILE_PERMISSION) == -1)
                {
                    int iperrno = Marshal.GetLastPInvokeError();
                    var logger = NLog.LogManager.GetCurrentClassLogger();
                    logger.Info($"Failed to set permission: {iperrno}");
                }

                // 起動に成功したらここまで
                return true;
            }

            // 既にFileが開かれていた場合には想定内のエラーなので例外を投げない
            int error = Marshal.GetLastPInvokeError();
            // Only ERRNO_LOCKED, a lock already held, counts as an expected refusal; any other
            // error becomes an IOException.
            if (error == ERRNO_LOCKED)
            {
                return false;
            }

            // それ以外のときにはUnknownErrorなので惜しみなく例外を投げる
            throw new System.IO.IOException($"Unknown error: {error}");
        }

        private void PlatformTerminate()
        {
            // Returns quietly when nothing is open, so calling Terminate after a failed
            // Initialize, or calling it twice, does nothing.
            if (opened_fd_ < 0)
            {
                return;
            }

            // fdは手動で閉じる必要がある
            int result = NativeMethods.close(opened_fd_);
            // On failure the exception is thrown before opened_fd_ is reset, so the old descriptor
            // is kept.
            if (result != 0)
            {
                int error = Marshal.GetLastPInvokeError();
                throw new System.IO.IOException($"Unknown error: {error}");
            }
            opened_fd_ = -1;
        }

        readonly string lock_name_;

        private const int LOCK_FILE_PERMISSION = 0b_110_110_110; // == 0666

        private const int ERRNO_LOCKED = 35;

        private int opened_fd_ = -1;

        [Flags]
        private enum OpenFlags
        {
            // https://learn.microsoft.com/en-us/dotnet/api/fcntl.open?view=net-8.0#remarks
            O_NONBLOCK = 0x0004, // Non blocking flag
            O_EXLOCK = 0x0020, // File open(2) flag for exclusive lock
            O_CREAT = 0x0200, // Create file if it doesn't exist
            O_TRUNC = 0x0400, // Truncate size to 0
            O_NOFOLLOW = 0x0100, // Don't follow symbolic links
        }

        private class NativeMethods
        {
            // Imports
            //refer to `https://pubs.opengroup.org/onlinepubs/009696799/functions/open.html`
            [DllImport("libc", SetLastError = true)]
            public static extern int open(string path, OpenFlags open_flags, ushort mode);

            // Imports
            //refer to `https://pubs.opengroup.org/onlinepubs/000095399/functions/fchmod.html`
            [DllImport("libc", SetLastError = true)]
            public static extern int fchmod(int fd, ushort mode);

            // Imports
            // refer to `https://pubs.opengroup.org/onlinepubs/009696699/functions/close.html`
            [DllImport("libc", SetLastError = true)]
            public static extern int close(int fd);
        }
    }
}
