namespace ScreenInStyle.Notification;

/// <summary>
/// Shows local notifications and reports the user's response to them.
/// </summary>
public interface ILocalNotificationService
{
    event EventHandler<NotificationData>? NotificationRespond;

    void ShowNotification(NotificationData data);

    void RemoveDeliveredNotifications(IEnumerable<string> identifiers);
}
