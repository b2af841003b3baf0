/*
 * A fluent helper that registers a disposable with a CompositeDisposable and hands the same
 * instance back.
 */
using System.Reactive.Disposables;

namespace ScreenInStyle.Common
{
    static class IDisposableExtension
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable disposables) where T : IDisposable
        {
            if (disposables == null)
            {
                // The disposable itself is not null-checked; only the target collection is
                // checked.
                throw new ArgumentNullException(nameof(disposables));
            }

            disposables.Add(disposable);
            // Returning the argument lets the call end a creation chain.
            return disposable;
        }
    }
}
