/*
 * Adds an AlmostEquals extension that compares two doubles within eps through MathEx.AreEqual.
 */
namespace ScreenInStyle.Common
{
    public static class DoubleExtensions
    {
        public static bool AlmostEquals(this double a, double b, double eps)
        {
            return MathEx.AreEqual(a, b, eps);
        }
    }
}
