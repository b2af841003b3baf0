using System;
using System.Threading;
using System.Windows.Threading;

namespace ScreenInStyle.Common
{
    /// <summary>
    /// Runs a Dispatcher on a dedicated background thread. Start creates the thread and returns
    /// once its Dispatcher exists; Stop shuts the Dispatcher down and waits for the thread, after
    /// which Start may run a new one. Dispatcher is null while no thread runs.
    /// </summary>
    public class DispatcherHolder : IDisposable
    {
        private readonly ApartmentState apartmentState;
        private readonly object lockObject = new object();
        private Thread? thread;

        public Dispatcher? Dispatcher { get; private set; }

        public DispatcherHolder(ApartmentState apartmentState)
        {
            this.apartmentState = apartmentState;
        }

        public void Start()
        {
            lock (lockObject)
            {
                if (thread != null)
                {
                    return;
                }

                using var started = new ManualResetEventSlim(false);
                thread = new Thread(() =>
                {
                    Dispatcher = Dispatcher.CurrentDispatcher;
                    started.Set();
                    Dispatcher.Run();
                });
                thread.IsBackground = true;
                thread.SetApartmentState(apartmentState);
                thread.Start();
                started.Wait();
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                if (thread == null)
                {
                    return;
                }

                Dispatcher?.InvokeShutdown();
                thread.Join();
                thread = null;
                Dispatcher = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
