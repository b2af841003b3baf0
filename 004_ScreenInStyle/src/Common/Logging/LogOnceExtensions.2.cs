/*
 * NLog extension methods that write a message only the first time a given key is seen in the
 * process. The Info, Warn and Error variants forward to LogOnce with a fixed level.
 */
using System.Collections.Concurrent;
using NLog;

namespace ScreenInStyle.Common.Logging
{
    /// <summary>
    /// Loggerに関する拡張メソッドのクラス
    /// </summary>
    public static class LogOnceExtensions
    {
        /// <summary>
        /// 一度だけ記録する
        /// </summary>
        public static void LogOnce(this ILogger logger, string key, LogLevel logLevel, string message)
        {
            // An empty argument array sends both overloads down the same path.
            LogOnce(logger, key, logLevel, message, Array.Empty<object>());
        }

        /// <summary>
        /// 一度だけ記録する
        /// </summary>
        public static void LogOnce(this ILogger logger, string key, LogLevel logLevel, string message, params object[] args)
        {
            // TryAdd is atomic, so when several threads race with the same key only one of them
            // writes. Later calls with that key are dropped, whatever their level or logger.
            if (logged_status_.TryAdd(key, true))
            {
                // Passing this class as the wrapper type lets NLog skip these frames when it works
                // out the caller's call site.
                logger.Log(typeof(LogOnceExtensions), LogEventInfo.Create(logLevel, null, null, message, args));
            }
        }

        /// <summary>
        /// 情報レベルで記録する(一度だけ)
        /// </summary>
        public static void InfoOnce(this ILogger logger, string key, string message)
        {
            logger.LogOnce(key, LogLevel.Info, message);
        }

        /// <summary>
        /// 情報レベルで記録する(一度だけ)
        /// </summary>
        public static void InfoOnce(this ILogger logger, string key, string message, params object[] args)
        {
            logger.LogOnce(key, LogLevel.Info, message, args);
        }

        /// <summary>
        /// 警告レベルで記録する(一度だけ)
        /// </summary>
        public static void WarnOnce(this ILogger logger, string key, string message)
        {
            logger.LogOnce(key, LogLevel.Warn, message);
        }

        /// <summary>
        /// 警告レベルで記録する(一度だけ)
        /// </summary>
        public static void WarnOnce(this ILogger logger, string key, string message, params object[] args)
        {
            logger.LogOnce(key, LogLevel.Warn, message, args);
        }

        /// <summary>
        /// エラーレベルで記録する(一度だけ)
        /// </summary>
        public static void ErrorOnce(this ILogger logger, string key, string message)
        {
            logger.LogOnce(key, LogLevel.Error, message);
        }

        /// <summary>
        /// エラーレベルで記録する(一度だけ)
        /// </summary>
        public static void ErrorOnce(this ILogger logger, string key, string message, params object[] args)
        {
            logger.LogOnce(key, LogLevel.Error, message, args);
        }

        /// <summary>
        /// Shared by all loggers for the life of the process. Nothing here removes a key, so each
        /// distinct key stays stored.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> logged_status_ = new();
    }
}
