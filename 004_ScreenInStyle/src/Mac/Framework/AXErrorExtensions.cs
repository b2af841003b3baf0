/*
 * Turns native AXError results into success checks, and throws an AXErrorException carrying the
 * code for any value other than Success.
 */
namespace ScreenInStyle.Mac.Framework;

internal static class AXErrorExtensions
{
    public static bool IsSucceeded(this AXError err) => err == AXError.Success;
    public static void ThrowIfError(this AXError err)
    {
        if (!IsSucceeded(err))
        {
            throw new AXErrorException(err);
        }
    }
}
