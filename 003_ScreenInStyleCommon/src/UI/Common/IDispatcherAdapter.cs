using System;
using System.Threading.Tasks;

namespace ScreenInStyleCommon.UI.Common;

/// <summary>
/// An adapter for wrapping a <c>Dispatcher</c> type.<br />
/// Intended to be used when the process cannot reference assemblies such as <c>PresentationFramework</c>.
/// <para>
/// This was introduced to prevent dependency on WPF functionality when directly accessing Screen In.exe's current screen information.
/// </para>
/// </summary>
public interface IDispatcherAdapter
{
    /// <summary>
    /// Run <paramref name="action"/> on a thread that can access UI thread items.
    /// </summary>
    /// <param name="action">The action to invoke</param>
    void Dispatch(Action action);

    /// <summary>
    /// Run <paramref name="action"/> on a thread that can access UI thread items, and returns a <see cref="Task"/> of it.
    /// </summary>
    /// <param name="action">The action to invoke</param>
    /// <returns>A <see cref="Task"/> object with the running task.</returns>
    Task DispatchAsync(Action action);
}
