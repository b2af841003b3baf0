/*
 * IsOK compares a MacErrors value with MacErrors.OK, and IsError checks whether its underlying
 * integer is nonzero.
 */
namespace ScreenInStyle.Common.Mac
{
    public static class MacErrorsExtensions
    {
        public static bool IsOK(this MacErrors value)
        {
            return (value == MacErrors.OK);
        }

        public static bool IsError(this MacErrors value)
        {
            return ((int)value != 0);
        }
    }
}
