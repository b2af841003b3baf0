using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Reactive.Disposables;

namespace ScreenInStyleCommon.UI
{
    /// <summary>
    /// A view model whose subscriptions, collected in DisposableObjects, end when it is disposed.
    /// </summary>
    public abstract class DisposableObservableObject : ObservableObject, IDisposable
    {
        protected CompositeDisposable DisposableObjects { get; } = new CompositeDisposable();

        public virtual void Dispose()
        {
            DisposableObjects.Dispose();
        }
    }
}
