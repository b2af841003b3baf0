/*
 * Two-valued off/on switch; Off is value 0, the default.
 */
namespace ScreenInStyleCommon.MonitorManagement;

public enum Condition
{
    Off,
    On,
}
