// Stands in for UserNotifications of the Apple bindings: the notification center of this host, which grants authorization and presents notifications on the console.
using Foundation;

namespace UserNotifications;

[Flags]
public enum UNAuthorizationOptions : ulong
{
    None = 0,
    Badge = 1 << 0,
    Sound = 1 << 1,
    Alert = 1 << 2,
}

[Flags]
public enum UNNotificationPresentationOptions : ulong
{
    None = 0,
    Badge = 1 << 0,
    Sound = 1 << 1,
    Alert = 1 << 2,
    List = 1 << 3,
    Banner = 1 << 4,
}

public class UNNotificationContent : NSObject
{
    public string Title { get; private protected set; } = string.Empty;

    public string Body { get; private protected set; } = string.Empty;
}

public class UNMutableNotificationContent : UNNotificationContent
{
    public new string Title
    {
        get => base.Title;
        set => base.Title = value;
    }

    public new string Body
    {
        get => base.Body;
        set => base.Body = value;
    }
}

public class UNNotificationTrigger : NSObject
{
}

public class UNNotificationRequest : NSObject
{
    private UNNotificationRequest(string identifier, UNNotificationContent content)
    {
        Identifier = identifier;
        Content = content;
    }

    public string Identifier { get; }

    public UNNotificationContent Content { get; }

    /// <summary>
    /// The request keeps a copy of the content, so later changes to a mutable content don't reach it.
    /// This host delivers every request at once, as a null trigger asks.
    /// </summary>
    public static UNNotificationRequest FromIdentifier(string identifier, UNNotificationContent content, UNNotificationTrigger? trigger)
        => new UNNotificationRequest(identifier, new UNMutableNotificationContent { Title = content.Title, Body = content.Body });
}

public class UNNotification : NSObject
{
    internal UNNotification(UNNotificationRequest request)
    {
        Request = request;
    }

    public UNNotificationRequest Request { get; }
}

public class UNNotificationResponse : NSObject
{
    internal UNNotificationResponse(UNNotification notification)
    {
        Notification = notification;
    }

    public UNNotification Notification { get; }
}

public class UNUserNotificationCenterDelegate : NSObject
{
    public virtual void WillPresentNotification(UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler)
        => completionHandler(UNNotificationPresentationOptions.None);

    public virtual void DidReceiveNotificationResponse(UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler)
        => completionHandler();
}

/// <summary>
/// Delivers requests at once (a null trigger), asks the delegate how to present each one and
/// writes the presented ones to the console; delivered ones are kept until removed.
/// </summary>
public class UNUserNotificationCenter : NSObject
{
    private readonly List<UNNotification> delivered_ = new();
    private UNAuthorizationOptions authorized_ = UNAuthorizationOptions.None;

    public static UNUserNotificationCenter Current { get; } = new UNUserNotificationCenter();

    public UNUserNotificationCenterDelegate? Delegate { get; set; }

    /// <summary>
    /// The user of this host allows what is asked; the answer comes on another thread.
    /// </summary>
    public void RequestAuthorization(UNAuthorizationOptions options, Action<bool, NSError?> completionHandler)
    {
        lock (delivered_)
            authorized_ |= options;
        Task.Run(() => completionHandler(true, null));
    }

    public void AddNotificationRequest(UNNotificationRequest request, Action<NSError?>? completionHandler)
    {
        bool allowed;
        lock (delivered_)
            allowed = authorized_.HasFlag(UNAuthorizationOptions.Alert);
        if (!allowed)
        {
            // UNErrorCodeNotificationsNotAllowed
            completionHandler?.Invoke(new NSError(new NSString("UNErrorDomain"), 1));
            return;
        }

        var notification = new UNNotification(request);
        var presentation = UNNotificationPresentationOptions.None;
        if (Delegate is { } center_delegate)
            center_delegate.WillPresentNotification(this, notification, options => presentation = options);

        if ((presentation & (UNNotificationPresentationOptions.Banner | UNNotificationPresentationOptions.Alert)) != 0)
            Console.WriteLine($"[notification] {request.Content.Title}: {request.Content.Body}");
        lock (delivered_)
        {
            delivered_.RemoveAll(n => n.Request.Identifier == request.Identifier);
            if (presentation.HasFlag(UNNotificationPresentationOptions.List))
                delivered_.Add(notification);
        }
        completionHandler?.Invoke(null);
    }

    public void RemoveDeliveredNotifications(string[] identifiers)
    {
        lock (delivered_)
            delivered_.RemoveAll(n => identifiers.Contains(n.Request.Identifier));
    }

    public void RemoveAllDeliveredNotifications()
    {
        lock (delivered_)
            delivered_.Clear();
    }
}
