/*
 * Computes a randomized retry delay in seconds that grows with the failure count.
 */
using System;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal static class RetryBackoffCalculator
    {
        public static int CalculateSeconds(int failureCount, Func<int, int, int> nextInt)
        {
            const int baseSeconds = 60;
            const int maxSeconds = 21600;
            // Upper bound is 60·2^failureCount, capped at 21600. Example: 3 failures give 480, so
            // nextInt(60, 481) is called and its result is clamped to 60..480. Zero or negative
            // counts return 60.
            var upper = (int)Math.Min(maxSeconds, baseSeconds * Math.Pow(2, failureCount));
            if (upper <= baseSeconds)
            {
                return baseSeconds;
            }

            var selected = nextInt(baseSeconds, upper + 1);
            return Math.Min(upper, Math.Max(baseSeconds, selected));
        }
    }
}
