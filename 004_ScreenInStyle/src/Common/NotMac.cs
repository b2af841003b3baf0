/*
 * Timer helpers. IntervalTimer raises Elapsed repeatedly through an Rx interval subscription.
 * TimeoutTimer runs a callback once after a delay and cancels any timeout still pending, so only
 * the latest one fires.
 */
using System.Reactive.Linq;

namespace ScreenInStyle.Common
{
    internal class IntervalTimer : ITimer
    {
        public IntervalTimer(TimeSpan interval)
        {
            interval_ = interval;
        }

        public event EventHandler? Elapsed;

        public void Start()
        {
            // The lock serialises Start and Stop across threads. A second Start while running is
            // ignored, and a Start after Stop begins a new interval counted from that moment.
            lock (locker_)
            {
                if (timer_ == null)
                {
                    timer_ = Observable.Interval(interval_).Subscribe(_ =>
                    {
                        // Raised on the Rx scheduler's thread, not the thread that called Start.
                        Elapsed?.Invoke(this, EventArgs.Empty);
                    });
                }
            }
        }

        public void Stop()
        {
            lock (locker_)
            {
                if (timer_ != null)
                {
                    timer_.Dispose();
                    timer_ = null;
                }
            }
        }

        readonly private object locker_ = new object();

        readonly TimeSpan interval_;
        IDisposable? timer_ = null;
    }

    public class TimeoutTimer : ITimeoutTimer
    {
        public TimeoutTimer()
        {
            cts_ = new CancellationTokenSource();
        }

        public async Task SetTimeout(TimeSpan timeout, Func<Task> callback, CancellationToken cancellationToken = default)
        {
            // キャンセル
            Cancel();

            // 新しく開始する
            cts_ = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // A cancel from this class or from the caller's token ends the delay with
            // TaskCanceledException, which is swallowed. Exceptions thrown by the callback still
            // propagate.
            try
            {
                await Task.Delay(timeout, cts_.Token);
                if (!cts_.Token.IsCancellationRequested)
                {
                    await callback();
                }
            }
            catch (TaskCanceledException) { }
        }

        public Task SetTimeout(TimeSpan timeout, Action callback, CancellationToken cancellationToken = default)
        {
            return SetTimeout(timeout, () => { callback(); return Task.CompletedTask; }, cancellationToken);
        }

        public void Cancel()
        {
            cts_?.Cancel();
            cts_?.Dispose();
            cts_ = new CancellationTokenSource(); // 次回の利用のため
        }

        private CancellationTokenSource cts_;
    }
}
