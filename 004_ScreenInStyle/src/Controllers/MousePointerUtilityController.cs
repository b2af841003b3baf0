/*
 * Watches mouse movement and, unless suppressed, forwards each move to a pointer operator and,
 * when enabled, to a location indicator. Both run on a dedicated STA dispatcher thread. Start
 * builds the pointer, the operator and the indicator, creating the indicator on that thread, then
 * subscribes to moves according to the configuration. Each configuration change re-evaluates
 * whether the hook is needed. Stop unsubscribes and stops the dispatcher, and Dispose disposes the
 * dispatcher holder. One lock guards starting and stopping, and a second lock serialises hook
 * changes.
 */
using ScreenInStyle.Common;
using ScreenInStyle.Models.MousePointerUtility;
using ScreenInStyle.Models.Settings;
using ScreenInStyleCommon.Common;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Threading;
using IMousePointer = ScreenInStyle.Models.MousePointerUtility.IMousePointer;

namespace ScreenInStyle.Controllers
{
    public class MousePointerUtilityController : IDisposable
    {
        /// <summary>
        /// Read and written only under stateLockObject; it makes repeated Start or Stop calls
        /// no-ops.
        /// </summary>
        bool initialized = false;
        MPUConfig? mpuConfig;
        ISuppressChecker? suppressChecker;
        log4net.ILog? logger;

        IMousePointer? mousePointer;
        PointerOperator? ptOperator;
        LocationIndicator? ptLocator;

        private readonly object stateLockObject = new object();
        /// <summary>
        /// Guards hook registration, which ConfigurationChanged can trigger outside Start and Stop.
        /// </summary>
        private readonly object eventLockObject = new object();

        /// <summary>
        /// A single STA thread on which every operator and locator trigger runs.
        /// </summary>
        private readonly DispatcherHolder mtDispatcher = new DispatcherHolder(ApartmentState.STA);

        public void Start(MPUConfig mpuConfig, ISuppressChecker suppressChecker, MonitorController monitorController, log4net.ILog logger)
        {
            lock (stateLockObject)
            {
                if (initialized)
                {
                    return;
                }
                initialized = true;

                this.mpuConfig = mpuConfig;
                this.mpuConfig.ConfigurationChanged += (object o, EventArgs e) => { SetupEvents(); };
                this.suppressChecker = suppressChecker;
                this.logger = logger;

                mousePointer = new MousePointer();
                IScreenInformation screenInformation = new ScreenInformation();
                ptOperator = new PointerOperator(mousePointer, screenInformation, monitorController, mpuConfig);

                // The dispatcher must be running before Invoke, because the indicator is created
                // synchronously on its thread.
                mtDispatcher.Start();
                // The locator window belongs to the dispatcher thread, where its Trigger runs.
                ptLocator = mtDispatcher.Dispatcher!.Invoke(() => new LocationIndicator(mousePointer));

                // Subscribing last ensures OnMouseMove never runs before ptOperator and ptLocator
                // exist.
                SetupEvents();
            }
        }

        public void Stop()
        {
            lock (stateLockObject)
            {
                if (!initialized)
                {
                    return;
                }
                initialized = false;

                // Unsubscribing first stops new moves from being posted to the dispatcher that is
                // about to stop.
                TeardownEvents();

                mtDispatcher.Stop();
            }
        }

        /// <summary>
        /// Suppression is checked on the calling thread, so nothing is queued while suppressed.
        /// </summary>
        void OnMouseMove(object? sender, Point point)
        {
            if (suppressChecker!.Suppressed)
            {
                return;
            }

            // BeginInvoke queues the work without blocking the mouse event source. Send is the
            // highest dispatcher priority, and a null dispatcher means nothing is posted.
            // Exceptions are logged on the dispatcher thread, so they never reach the event
            // source.
            mtDispatcher.Dispatcher?.BeginInvoke((System.Action)(() =>
            {
                try
                {
                    ptOperator!.Trigger();
                }
                catch (Exception ex)
                {
                    logger!.Error("An error occurred.", ex);
                }
            }), DispatcherPriority.Send, Array.Empty<object>());

            // The flag is read on every move, so toggling the indicator takes effect on the next
            // move.
            if (mpuConfig!.PositionIndicatorEnabled)
            {
                mtDispatcher.Dispatcher?.BeginInvoke((System.Action)(() =>
                {
                    try
                    {
                        ptLocator!.Trigger(point);
                    }
                    catch (Exception ex)
                    {
                        logger!.Error("An error occurred.", ex);
                    }
                }), DispatcherPriority.Send, Array.Empty<object>());
            }
        }

        void SetupEvents()
        {
            lock (eventLockObject)
            {
                // The hook is kept while at least one of warp, smooth or position indicator is
                // enabled, and removed when all three are off.
                if (mpuConfig!.WarpEnabled || mpuConfig!.SmoothEnabled || mpuConfig!.PositionIndicatorEnabled)
                {
                    RegisterMouseMoveEvent();
                }
                else
                {
                    UnregisterMouseMoveEvent();
                }
            }
        }

        void TeardownEvents()
        {
            lock (eventLockObject)
            {
                UnregisterMouseMoveEvent();
            }
        }

        void RegisterMouseMoveEvent()
        {
            logger!.Info("MPU: Register mouse hook.");
            // Removing before adding keeps exactly one handler even when configuration changes
            // call this again. Removing a handler that is not subscribed has no effect.
            mousePointer!.MouseMove -= OnMouseMove;
            mousePointer!.MouseMove += OnMouseMove;
        }

        void UnregisterMouseMoveEvent()
        {
            logger!.Info("MPU: Unregister mouse hook.");
            mousePointer!.MouseMove -= OnMouseMove;
        }

        #region IDisposable support

        private bool disposedValue;

        /// <summary>
        /// disposedValue makes repeated Dispose calls no-ops. Only the dispatcher holder is
        /// released, and only when called with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    mtDispatcher?.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
