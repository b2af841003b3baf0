/*
 * Turns a dispatcher timer into a one-shot timeout that fires once after each Start or Restart.
 */
using System.Windows.Threading;

namespace ScreenInStyle.Views.Common
{
    public class DispatcherTimeout : DispatcherTimer
    {
        public DispatcherTimeout()
        {
            Init();
        }

        public DispatcherTimeout(DispatcherPriority priority) : base(priority)
        {
            Init();
        }


        public void Restart()
        {
            Stop();
            Start();
        }

        private void Init()
        {
            // Stopping inside Tick keeps the timer from firing again every interval.
            Tick += (o, e) => { Stop(); };
        }
    }
}
