/*
 * Each method writes its message at its level only when OnceLogCache.i.TryAdd for the key, with
 * the current UTC time, returns true. Callers pass fixed keys, such as those in the sync service's
 * two-second pass.
 */
using NLog;

namespace ScreenInStyle.Common.Logging;

public static class LogOnceExtensions {
  public static void WarnOnce(this NLog.ILogger logger, string key, string message_template, params object?[]? values) {
    if (OnceLogCache.i.TryAdd(key, DateTime.UtcNow)) {
      logger.Warn(message_template, values);
    }
  }

  public static void ErrorOnce(this NLog.ILogger logger, string key, string message_template, params object?[]? values) {
    if (OnceLogCache.i.TryAdd(key, DateTime.UtcNow)) {
      logger.Error(message_template, values);
    }
  }

  public static void InfoOnce(this NLog.ILogger logger, string key, string message_template, params object?[]? values) {
    if (OnceLogCache.i.TryAdd(key, DateTime.UtcNow)) {
      logger.Info(message_template, values);
    }
  }
}
