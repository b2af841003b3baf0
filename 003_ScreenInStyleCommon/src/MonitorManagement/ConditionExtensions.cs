/*
 * Converts a Condition to a bool: only On gives true, while Off and any other value give false.
 */
namespace ScreenInStyleCommon.MonitorManagement;

public static class ConditionExtensions
{
    public static bool AsBool(this Condition condition)
    {
        return condition switch
        {
            Condition.Off => false,
            Condition.On => true,
            _ => false
        };
    }
}
