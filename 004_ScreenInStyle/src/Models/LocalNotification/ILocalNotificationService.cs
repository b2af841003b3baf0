using System;
using System.Collections.Generic;

namespace ScreenInStyle.Models.LocalNotification {
    /// <summary>
    /// Shows notifications to the user and reports which one the user answered.
    /// </summary>
    public interface ILocalNotificationService {
        event EventHandler<NotificationData> NotificationRespond;

        void ShowNotification(NotificationData data);

        void RemoveDeliveredNotifications(IEnumerable<string> identifiers);
    }
}
