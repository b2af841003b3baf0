using ScreenInStyle.Notification;

namespace ScreenInStyle.Tests.Mac;

/// <summary>
/// The user's notification centre: records what the program shows.
/// </summary>
class Notifications : ILocalNotificationService
{
#pragma warning disable CS0067 // nobody clicks a notification here
    public event EventHandler<NotificationData>? NotificationRespond;
#pragma warning restore CS0067
    public List<NotificationData> Shown { get; } = [];
    public void ShowNotification(NotificationData data) => Shown.Add(data);
    public void RemoveDeliveredNotifications(IEnumerable<string> identifiers) { }
}
