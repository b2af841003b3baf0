/*
 * Read-only view of whether something is currently suppressed.
 */
namespace ScreenInStyleCommon.Common;

public interface ISuppressChecker
{
    bool Suppressed { get; }
}
