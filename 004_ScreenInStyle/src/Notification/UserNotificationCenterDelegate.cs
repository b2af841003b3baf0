using UserNotifications;

namespace ScreenInStyle.Notification;

/// <summary>
/// Delegate for handling user notification center events.
/// </summary>
public class UserNotificationCenterDelegate : UNUserNotificationCenterDelegate
{
    /// <summary>
    /// Event that is raised when a notification is responded to.
    /// </summary>
    public event EventHandler<UNNotificationResponse>? NotificationRespond;

    /// <summary>
    /// Called when a notification is about to be presented.
    /// </summary>
    /// <param name="center">Notification center.</param>
    /// <param name="notification">Notification.</param>
    /// <param name="completionHandler">Completion handler.</param>
    public override void WillPresentNotification(UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler)
    {
        // Call completionHandler with the desired presentation options
        completionHandler?.Invoke(UNNotificationPresentationOptions.Banner | UNNotificationPresentationOptions.List);
    }

    /// <summary>
    /// Called when a notification response is received.
    /// </summary>
    /// <param name="center">Notification center.</param>
    /// <param name="response">Notification response.</param>
    /// <param name="completionHandler">Completion handler.</param>
    public override void DidReceiveNotificationResponse(UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler)
    {
        // Subscribers run before the system is told handling is done. If a subscriber throws, the
        // completion handler below is skipped. LocalNotificationService's handler catches its own
        // exceptions.
        NotificationRespond?.Invoke(this, response);
        // The completion handler must be called for every response so the system knows handling
        // has finished.
        completionHandler?.Invoke();
    }
}
