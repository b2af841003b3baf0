/*
 * Shows Windows toast notifications and reports the user's clicks on them as NotificationData.
 * Each toast carries its identifier, title and message both as visible text and as launch
 * arguments. The toast Tag is also set to the identifier. On activation the arguments are parsed
 * back into a record and NotificationRespond is raised. Start subscribes to activation, and Stop
 * clears delivered toasts, unsubscribes and uninstalls the compat registration.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using log4net;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ScreenInStyle.Models.LocalNotification {
    public class LocalNotificationService : ILocalNotificationService {
        public LocalNotificationService() {
        }

        public event EventHandler<NotificationData>? NotificationRespond;

        public void Start() {
            ToastNotificationManagerCompat.OnActivated += OnNotificationRespond;
        }

        public void Stop() {
            RemoveAllDeliveredNotifications();
            ToastNotificationManagerCompat.OnActivated -= OnNotificationRespond;
            // Runs last, after the history is cleared and the handler detached.
            ToastNotificationManagerCompat.Uninstall();
        }

        public void ShowNotification(NotificationData data) {
            new ToastContentBuilder()
                .AddAttributionText("Screen InStyle")
                .AddText(data.Title)
                .AddText(data.Message)
                .AddArgument("NotificationData_Identifier", data.Identifier)
                .AddArgument("NotificationData_Title", data.Title)
                .AddArgument("NotificationData_Message", data.Message)
                .Show(toast => {
                    // Tagging with the identifier is what lets History.Remove(identifier) find
                    // this toast later.
                    toast.Tag = data.Identifier;
                });
        }

        public void RemoveAllDeliveredNotifications() {
            ToastNotificationManagerCompat.History.Clear();
        }

        public void RemoveDeliveredNotifications(IEnumerable<string> identifiers) {
            foreach (var identifier in identifiers) {
                ToastNotificationManagerCompat.History.Remove(identifier);
            }
        }

        private void OnNotificationRespond(ToastNotificationActivatedEventArgsCompat e) {
            ToastArguments toastArgs = ToastArguments.Parse(e.Argument);

            // All three arguments must be present; a toast missing any of them raises no event.
            if (toastArgs.TryGetValue("NotificationData_Identifier", out string? Identifier)
                && toastArgs.TryGetValue("NotificationData_Title", out string? Title)
                && toastArgs.TryGetValue("NotificationData_Message", out string? Message)) {
                NotificationRespond?.Invoke(this, new NotificationData(Title, Message, Identifier));
            }
        }
    }
}
