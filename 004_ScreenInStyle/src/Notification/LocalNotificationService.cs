using NLog;
using UserNotifications;

namespace ScreenInStyle.Notification;

/// <summary>
/// Provides methods for sending local notifications on the device.
/// </summary>
public class LocalNotificationService : ILocalNotificationService, IScreenInStyleFunctionService
{
    private static ILogger logger_ = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// One delegate instance serves the whole service lifetime. Start adds the handler and Stop
    /// removes it, so calling Start twice without Stop delivers each response twice.
    /// </summary>
    private UserNotificationCenterDelegate notification_delegate_ = new();

    /// <summary>
    /// Event that is raised when the notification operation completes.
    /// </summary>
    public event EventHandler<NotificationData>? NotificationRespond;

    /// <summary>
    /// Starts the local notification service.
    /// </summary>
    public void Start()
    {
        PlatformStart();
    }

    /// <summary>
    /// Stops the local notification service.
    /// </summary>
    public void Stop()
    {
        PlatformStop();
    }

    /// <summary>
    /// Requests authorization to send local notifications.
    /// </summary>
    public void RequestAuthorization()
    {
        PlatformRequestAuthorization();
    }

    /// <summary>
    /// Shows a local notification with the given data.
    /// </summary>
    /// <param name="data">Notification data.</param>
    public void ShowNotification(NotificationData data)
    {
        PlatformShowNotification(data);
    }

    /// <summary>
    /// Removes delivered notifications with the given identifiers.
    /// </summary>
    /// <param name="identifiers">Notification identifiers.</param>
    public void RemoveDeliveredNotifications(IEnumerable<string> identifiers)
    {
        PlatformRemoveDeliveredNotifications(identifiers);
    }

    /// <summary>
    /// Removes all delivered notifications.
    /// </summary>
    public void RemoveAllDeliveredNotifications()
    {
        PlatformRemoveAllDeliveredNotifications();
    }

    /// <summary>
    /// Starts the local notification service on the platform.
    /// </summary>
    private void PlatformStart()
    {
        // The handler is attached before the delegate is assigned, so no response arrives before
        // it can be forwarded.
        notification_delegate_.NotificationRespond += OnNotificationRespond;

        // サービスとデリゲートを紐づける
        UNUserNotificationCenter.Current.Delegate = notification_delegate_;

        // この時点で通知のAuthorizationをとっておく
        RequestAuthorization();
    }

    /// <summary>
    /// Stops the local notification service on the platform.
    /// </summary>
    private void PlatformStop()
    {
        // The center's delegate stays assigned after Stop, but responses are no longer forwarded
        // to NotificationRespond.
        notification_delegate_.NotificationRespond -= OnNotificationRespond;

        // 表示されている通知も削除しておく
        UNUserNotificationCenter.Current.RemoveAllDeliveredNotifications();
    }

    /// <summary>
    /// Requests authorization to send local notifications on the platform.
    /// </summary>
    private void PlatformRequestAuthorization()
    {
        // The outcome is only logged and the error object is ignored. Nothing here stops
        // ShowNotification from being called when permission is denied.
        UNUserNotificationCenter.Current.RequestAuthorization(
            UNAuthorizationOptions.Alert | UNAuthorizationOptions.Sound,
            (bool granted, Foundation.NSError err) => {

                if (!granted) {
                    logger_.Info("Notification permission was not granted.");
                }
            });
    }

    /// <summary>
    /// Shows a local notification with the given data on the platform.
    /// </summary>
    /// <param name="data">Notification data.</param>
    private void PlatformShowNotification(NotificationData data)
    {
        var content = new UNMutableNotificationContent() {
            Title = data.Title,
            Body = data.Message
        };

        // A null trigger asks for immediate delivery. Reusing an identifier replaces the earlier
        // request with that identifier. The null completion handler means add failures go
        // unobserved.
        var request = UNNotificationRequest.FromIdentifier(data.Identifier, content, null);
        UNUserNotificationCenter.Current.AddNotificationRequest(request, null);
    }

    /// <summary>
    /// Removes delivered notifications with the given identifiers on the platform.
    /// </summary>
    /// <param name="identifiers">Notification identifiers.</param>
    private void PlatformRemoveDeliveredNotifications(IEnumerable<string> identifiers)
    {
        // The identifiers are materialized into an array because the native API takes an array,
        // not a lazy sequence.
        UNUserNotificationCenter.Current.RemoveDeliveredNotifications(identifiers.ToArray());
    }

    /// <summary>
    /// Removes all delivered notifications on the platform.
    /// </summary>
    private void PlatformRemoveAllDeliveredNotifications()
    {
        UNUserNotificationCenter.Current.RemoveAllDeliveredNotifications();
    }

    /// <summary>
    /// Called when the notification operation completes.
    /// </summary>
    /// <param name="sender">Parameter.</param>
    /// <param name="response">Notification response.</param>
    private void OnNotificationRespond(object? sender, UNNotificationResponse response)
    {
        try {
            // Rebuilds NotificationData from the delivered content and identifier. Exceptions from
            // subscribers are caught and logged so they do not escape into the platform callback.
            NotificationRespond?.Invoke(this, new NotificationData(response.Notification.Request.Content.Title, response.Notification.Request.Content.Body, response.Notification.Request.Identifier));

        } catch (Exception e) {
            logger_.Error(e, "Failed to handle notification response.");
        }
    }
}
