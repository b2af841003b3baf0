/*
 * Composes Rx operators into two time-based helpers: one gathers bursts of items into lists and
 * the other lets one item through per time window. Each wraps the source in Publish so that its
 * inner operators share a single subscription.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reactive.Threading;
using System.Runtime.CompilerServices;

namespace ScreenInStyle.Common
{
    /// <summary>
    /// リアクティブ拡張を組み合わせた拡張メソッド
    /// </summary>
    static class RxExtensions
    {

        /// <summary>
        /// BufferUntilInactive は、イベントストリームでバッファを作成し、一定時間の間息をしなくなったときにプッシュアウトします。
        /// これは、Throttle のように動作しますが、最初のイベントを公開するのではなく、すべてのイベントをリストに収集します。
        /// このメソッドは、バーストが発生したときに一括処理するイベントのストリームに最適です。
        /// </summary>
        public static IObservable<IList<T>> BufferUntilInactive<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler? scheduler = null)
        {
            if (scheduler == null)
            {
                scheduler = Scheduler.Default;
            }

            // Each window closes when Throttle fires, which happens dueTime after the last item
            // with no newer one. For example, with dueTime 300 ms, items at 0, 100 and 200 ms give
            // one list of three at about 500 ms.
            return source.Publish(published => published
                .Window(() => published.Throttle(dueTime, scheduler))
                .SelectMany(window => window.ToList()));
        }

        /// <summary>
        /// ThrottleFirstは、シーケンスの最初の項目だけを取り出し、
        /// それ以降は指定期間が過ぎるまで後続の項目を無視します。
        /// </summary>
        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler? scheduler = null)
        {
            if (scheduler == null)
            {
                // DisableOptimizations hides the scheduler's optional extensions, such as
                // long-running scheduling, from Rx, so Delay uses only the basic scheduler calls.
                scheduler = Scheduler.DisableOptimizations(TaskPoolScheduler.Default);
            }

            // Take(1) passes the first item and later items are ignored until the delay timer
            // fires. Repeat then waits for the next item, and the outer TakeUntil ends everything
            // when the source completes. With dueTime 1 s and items at 0, 0.3 and 1.2 s, the items
            // at 0 and 1.2 s get through.
            return source.Publish(published =>
                published.Take(1)
                    .Concat(published.IgnoreElements().TakeUntil(Observable.Return(default(T)).Delay(dueTime, scheduler)))
                    .Repeat()
                    .TakeUntil(published.IgnoreElements().Concat(Observable.Return(default(T))))
            );
        }
    }

}
