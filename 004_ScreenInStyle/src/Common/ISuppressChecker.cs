/*
 * Contract for asking whether something is currently suppressed.
 */
namespace ScreenInStyle.Common
{
    public interface ISuppressChecker
    {
        bool IsSuppressed { get; }
    }
}
