/*
 * Reports which macOS application comes to the front and lists the running regular applications.
 * The public event subscribes to the shared workspace notification registry only while it has at
 * least one handler: the first add registers and the last remove unregisters. The lock makes each
 * check-and-change one step, so concurrent subscribers cannot register twice or leave a stale
 * registration. Platform notifications are turned into RunningApp values and forwarded to the
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using ScreenInStyle.Common;
using ScreenInStyle.Mac.Framework;

namespace ScreenInStyle.AutoColorMode
{
    internal class AppMonitor : IAppMonitor
    {
        public event EventHandler<RunningApp> ActiveAppChanged
        {
            add
            {
                lock (event_lock_object_)
                {
                    if (!ActiveAppChanged_.HasReceiver())
                        PlatformRegisterActiveAppChanged();

                    ActiveAppChanged_ += value;
                }
            }

            remove
            {
                lock (event_lock_object_)
                {
                    ActiveAppChanged_ -= value;

                    if (!ActiveAppChanged_.HasReceiver())
                        PlatformUnregisterActivateAppChanged();
                }
            }
        }

        public IEnumerable<RunningApp> GetRunningApps() =>
            PlatformGetRunningApps();


        private void PlatformRegisterActiveAppChanged()
        {
            SharedWorkspaceNotificationRegistry.Instance.
                ApplicationActivated += OnApplicationActivated;
        }
        private void PlatformUnregisterActivateAppChanged()
        {
            SharedWorkspaceNotificationRegistry.Instance.
                ApplicationActivated -= OnApplicationActivated;
        }

        /// <summary>
        /// Only the NSWorkspace lookup happens at call time. Filtering and mapping run lazily each
        /// time the result is enumerated.
        /// </summary>
        private IEnumerable<RunningApp> PlatformGetRunningApps() =>
            (NSWorkspace.Global?.RunningApplications ?? Enumerable.Empty<NSRunningApplication>())
            .Where(x => x.ActivationPolicy == NSApplicationActivationPolicy.Regular)
            .Select(x =>
            {
                string? identifier = x.BundleIdentifier;
                // Ignore the app that the system cannot identify.
                if (identifier == null) return null;

                string name = x.LocalizedName ??
                    // If not found, use the bundle identifier.
                    x.BundleIdentifier ?? "";

                return new RunningApp(identifier, name);
            })
            .NonNull();


        /// <summary>
        /// The pid argument is not used; the frontmost application is queried instead. An app
        /// missing either its bundle identifier or its name is skipped without raising the event.
        /// </summary>
        private void OnApplicationActivated(object? sender, int pid)
        {
            NSRunningApplication? app = NSWorkspace.Global?.FrontmostApplication;
            if (app == null) return;

            string? identifier = app.BundleIdentifier;
            string? name = app.LocalizedName;
            if (identifier == null || name == null) return;

            // A throwing handler is logged without its exception details and does not propagate
            // back into the notification registry.
            try
            {
                ActiveAppChanged_?.Invoke(this, new RunningApp(identifier, name));
            }
            catch
            {
                logger_.Error("An error occurred while invoking the active app changed event.");
            }
        }


        private static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();

        private event EventHandler<RunningApp>? ActiveAppChanged_;

        private readonly object event_lock_object_ = new();
    }
}
