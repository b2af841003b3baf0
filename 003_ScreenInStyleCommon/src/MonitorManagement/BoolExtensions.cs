/*
 * Converts a bool to a Condition: false becomes Off and true becomes On.
 */
namespace ScreenInStyleCommon.MonitorManagement;

public static class BoolExtensions
{
    public static Condition AsCondition(this bool value)
    {
        return value switch
        {
            false => Condition.Off,
            true => Condition.On
        };
    }
}
