/*
 * Lazily creates a value once and shares it across threads, using LazyInitializer with a lock
 * object that is created on first use; the second constructor supplies a value that is ready at
 * once.
 */
using System.Threading;

namespace ScreenInStyle.Common
{
    /// <summary>
    /// スレッドセーフなLazy
    /// </summary>
    class AtomicLazy<T>
    {
        private readonly Func<T> factory_;
        private T value_ = default!;
        private bool initialized_ = false;
        private object? lock_ = null;

        public AtomicLazy(Func<T> factory)
        {
            factory_ = factory;
        }

        public AtomicLazy(T value)
        {
            value_ = value;
            initialized_ = true;
            // The factory is never called on this path because initialized_ is already true, so
            // null is never invoked.
            factory_ = null!;
        }

        public T Value
        {
            get
            {
                // The factory runs at most once while the lock is held, and every later read
                // returns the cached value_.
                return LazyInitializer.EnsureInitialized(ref value_, ref initialized_, ref lock_, factory_);
            }
        }
    }
}
