/*
 * Counts nested suppressions of monitor detection across threads. Each Suppress call raises a
 * shared counter and returns a token whose Dispose lowers it. Detection stays suppressed while any
 * token is undisposed.
 */
using System;
using System.Threading;

namespace ScreenInStyleCommon.MonitorManagement;

public class MonitorDetectionSuppressionState
{
    private int _suppressionCount;

    public bool IsSuppressed => Volatile.Read(ref _suppressionCount) > 0;

    public SuppressedToken Suppress()
    {
        Interlocked.Increment(ref _suppressionCount);
        return new SuppressedToken(this);
    }

    public sealed class SuppressedToken : IDisposable
    {
        private readonly MonitorDetectionSuppressionState _owner;
        private int _disposed;

        internal SuppressedToken(MonitorDetectionSuppressionState owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            // The atomic exchange lets only the first Dispose decrement, so repeated disposal
            // cannot drop the count below its live holders.
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                Interlocked.Decrement(ref _owner._suppressionCount);
            }
        }
    }
}
