namespace ScreenInStyle.Common
{
    public static class MathEx
    {
        /// <summary>
        /// a と b の差が eps 以内なら等しいとみなす
        /// </summary>
        public static bool AreEqual(double a, double b, double eps)
        {
            return Math.Abs(a - b) <= eps;
        }
    }
}
