/*
 * Extension methods that report whether a plain or generic event delegate has any subscriber, so
 * callers can skip building event arguments.
 */
using System.Linq;

namespace ScreenInStyle.Common;

static class EventHandlerExtension
{
    public static bool HasReceiver(this EventHandler? evt)
    {
        if (evt == null)
        {
            return false;
        }

        // A delegate that is not null but has an empty invocation list also counts as having no
        // receiver.
        if (evt.GetInvocationList().Count() == 0)
        {
            return false;
        }

        return true;
    }

    public static bool HasReceiver<T>(this EventHandler<T>? evt)
    {
        if (evt == null)
        {
            return false;
        }

        if (evt.GetInvocationList().Count() == 0)
        {
            return false;
        }

        return true;
    }
}
