using ScreenInStyleCommon.UI.Common;

namespace ScreenInStyle.UI.Common;

/// <summary>
/// <see cref="IDispatcherAdapter"/> over MAUI's <see cref="IDispatcher"/>.
/// </summary>
internal class MauiDispatcherAdapter : IDispatcherAdapter
{
    private readonly IDispatcher dispatcher_;

    public MauiDispatcherAdapter(IDispatcher dispatcher)
    {
        dispatcher_ = dispatcher;
    }

    public void Dispatch(Action action)
    {
        dispatcher_.Dispatch(action);
    }

    public Task DispatchAsync(Action action)
    {
        return dispatcher_.DispatchAsync(action);
    }
}
