/*
 * Immutable title, message and identifier carried through a toast and back.
 */
namespace ScreenInStyle.Models.LocalNotification {
    public record NotificationData(string Title, string Message, string Identifier);
}
