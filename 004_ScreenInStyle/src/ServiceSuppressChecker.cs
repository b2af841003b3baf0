/*
 * Holds one suppression flag behind a lock, shared through ISuppressToken for writers and
 * ISuppressChecker for readers. Calls don't nest, so a single Unsuppress clears any number of
 * earlier Suppress calls. Logging happens after the lock is released.
 */
using NLog;

namespace ScreenInStyle
{
    public class ServiceSuppressChecker : ISuppressToken, ISuppressChecker
    {
        private static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();

        public bool Suppressed
        {
            get
            {
                lock (locker_)
                    return suppressed_;
            }
        }

        public void Suppress()
        {
            lock (locker_)
                suppressed_ = true;
            logger_.Debug("Suppressed.");
        }

        public void Unsuppress()
        {
            lock (locker_)
                suppressed_ = false;
            logger_.Debug("Unsuppressed.");
        }

        private readonly object locker_ = new object();

        private bool suppressed_;
    }
}
