using System;
using System.Reactive.Disposables;

namespace ScreenInStyleCommon.Common;

/// <summary>
/// Extension helpers for registering disposables in a CompositeDisposable.
/// </summary>
public static class IDisposableExtension
{
    /// <summary>
    /// Add this disposable to the given <see cref="CompositeDisposable"/>.
    /// </summary>
    public static T AddTo<T>(this T disposable, CompositeDisposable disposables)
        where T : IDisposable
    {
        // Fail early on a null target so the disposable is never silently left unregistered.
        if (disposables is null)
        {
            throw new ArgumentNullException(nameof(disposables));
        }

        disposables.Add(disposable);
        // Returning the same instance lets the call be chained inline after creation.
        return disposable;
    }
}
