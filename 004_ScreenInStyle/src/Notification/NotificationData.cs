namespace ScreenInStyle.Notification;

/// <summary>
/// Represents notification data for the application.
/// </summary>
/// <param name="Title">Notification title.</param>
/// <param name="Message">Notification message.</param>
/// <param name="Identifier">Notification identifier.</param>
public record NotificationData(string Title, string Message, string Identifier);
