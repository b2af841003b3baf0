/*
 * Shows one local notification while the firmware update service reports an available, non-snoozed
 * update, and removes it once the state moves on. Start subscribes to state changes and
 * notification responses, then applies the current state at once; Stop unsubscribes and removes
 * the notification. After a successful show, a key made from the candidate's product code and new
 * version is remembered so that repeated state events for the same candidate do not notify again.
 * Removing the notification clears that key. Clicking the notification removes it and starts the
 * update wizard.
 */
using ScreenInStyle.Models.FirmwareUpdate;
using ScreenInStyle.Models.LocalNotification;
using ScreenInStyleCommon.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate.State;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScreenInStyle.Controllers
{
    internal class MonitorFirmwareUpdateNotificationController
    {
        private readonly IFirmwareUpdateService firmwareUpdateService_;
        private readonly ILocalNotificationService notificationService_;
        private readonly IMonitorFirmwareUpdateWizardManager wizardManager_;
        /// <summary>
        /// One fixed identifier is used to show the notification, to remove it and to recognise
        /// responses to it.
        /// </summary>
        private readonly string notificationId_ = "fwu_update_available";
        private bool started_;
        /// <summary>
        /// Key of the candidate last shown successfully, or null when no notification is considered
        /// shown.
        /// </summary>
        private string notifiedCandidateKey_;

        public MonitorFirmwareUpdateNotificationController(
            IFirmwareUpdateService firmwareUpdateService,
            ILocalNotificationService notificationService,
            IMonitorFirmwareUpdateWizardManager wizardManager)
        {
            firmwareUpdateService_ = firmwareUpdateService;
            notificationService_ = notificationService;
            wizardManager_ = wizardManager;
        }

        /// <summary>
        /// Calling Start a second time returns early, so handlers are never subscribed twice.
        /// </summary>
        public void Start()
        {
            if (started_)
            {
                return;
            }
            started_ = true;

            firmwareUpdateService_.StateChanged += OnStateChanged;
            notificationService_.NotificationRespond += OnNotificationRespond;
            // Applying the current state here covers an update that became available before
            // subscribing, without waiting for the next StateChanged.
            ReflectState(firmwareUpdateService_.CurrentState);
        }

        public void Stop()
        {
            if (!started_)
            {
                return;
            }
            started_ = false;

            firmwareUpdateService_.StateChanged -= OnStateChanged;
            notificationService_.NotificationRespond -= OnNotificationRespond;
            // Removal also clears the remembered key, so after a later Start the same candidate is
            // notified again.
            RemoveNotification();
        }

        private void OnStateChanged(object? sender, FirmwareUpdateState state)
        {
            ReflectState(state);
        }

        private void ReflectState(FirmwareUpdateState state)
        {
            // Any other state, an empty candidate list or a list where every candidate is snoozed
            // falls through to RemoveNotification.
            if (state is UpdateAvailable updateAvailable)
            {
                // Only the first non-snoozed candidate in list order decides the key.
                var candidate = updateAvailable.Candidates.FirstOrDefault(candidate => !candidate.IsSnoozed);
                if (candidate != null)
                {
                    string candidateKey = CreateCandidateKey(candidate);
                    if (candidateKey != notifiedCandidateKey_)
                    {
                        // The key is stored only after a successful show, so a failed show is
                        // retried on the next state event for the same candidate.
                        if (ShowNotification())
                        {
                            notifiedCandidateKey_ = candidateKey;
                        }
                    }
                    else
                    {
                        Logger.Debug("Firmware update notification is suppressed because the current candidate was already notified.");
                    }
                    // Returning here leaves any existing notification in place.
                    return;
                }
            }
            RemoveNotification();
        }

        private static string CreateCandidateKey(ProductUpdateInfo candidate)
        {
            // A change in either the product code or the new version yields a different key, which
            // counts as a new candidate to notify.
            return $"{candidate.ProductCode}\n{candidate.NewVersion}";
        }

        /// <summary>
        /// Failures are logged and reported as false rather than thrown, so ReflectState leaves the
        /// key unset.
        /// </summary>
        private bool ShowNotification()
        {
            try
            {
                notificationService_.ShowNotification(new NotificationData(
                    ScreenInStyleCommon.Resources.Strings.AppStrings.monitorFirmwareUpdateNotificationTitle,
                    ScreenInStyleCommon.Resources.Strings.AppStrings.monitorFirmwareUpdateIsAvailable,
                    notificationId_));
                Logger.Info("Firmware update notification is shown.");
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to show firmware update notification.", e);
                return false;
            }
        }

        private bool RemoveNotification()
        {
            // The key is cleared before the removal attempt, so it is reset even when removal
            // throws.
            notifiedCandidateKey_ = null;

            try
            {
                notificationService_.RemoveDeliveredNotifications(new List<string> { notificationId_ });
                Logger.Debug("Firmware update notification is removed.");
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to remove firmware update notification.", e);
                return false;
            }
        }

        /// <summary>
        /// Responses for notifications with any other identifier are ignored.
        /// </summary>
        private void OnNotificationRespond(object? sender, NotificationData notification)
        {
            if (notification.Identifier != notificationId_)
            {
                return;
            }

            Logger.Info("Firmware update notification was clicked. Opening firmware update wizard.");
            // This clears the key as well, so a later state event that still reports the same
            // candidate shows the notification again.
            RemoveNotification();
            wizardManager_.Start();
        }

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(MonitorFirmwareUpdateNotificationController));
    }
}
