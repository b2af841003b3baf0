/*
 * Implements the dispatcher interface over a WPF Dispatcher: Dispatch runs the action on its
 * thread and blocks until done, while DispatchAsync queues it and returns its task.
 */
namespace ScreenInStyle.Views.Common;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using ScreenInStyleCommon.UI.Common;

internal class WpfDispatcherAdapter : IDispatcherAdapter
{
  private Dispatcher dispatcher_;

  public WpfDispatcherAdapter(Dispatcher dispatcher)
  {
    this.dispatcher_ = dispatcher;
  }
  public void Dispatch(Action action)
  {
    dispatcher_.Invoke(action);
  }

  public Task DispatchAsync(Action action)
  {
    return dispatcher_.InvokeAsync(action).Task;

  }
}
