using System;
using System.Reactive.Disposables;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ScreenInStyleCommon.UI;

/// <summary>
/// An <see cref="ObservableObject"/> that owns disposables (e.g. event subscriptions) and disposes them with itself.
/// </summary>
public abstract class DisposableObservableObject : ObservableObject, IDisposable
{
    /// <summary>
    /// Disposables owned by the view model.
    /// </summary>
    protected CompositeDisposable DisposableObjects { get; } = new();

    public void Dispose()
    {
        DisposableObjects.Dispose();
        GC.SuppressFinalize(this);
    }
}
