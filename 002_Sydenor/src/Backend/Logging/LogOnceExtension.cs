using System;
using System.Collections.Concurrent;
using NLog;

namespace Sydenor.Backend.Logging
{
    /// <summary>
    /// Warnings written once for the same logger and domain objects (every time when debug is on),
    /// so a fault that repeats each frame does not flood the log. ClearUser and ClearApp forget
    /// what was written.
    /// </summary>
    public static class LogOnceExtension
    {
        private static readonly ConcurrentDictionary<string, bool> Written = new ConcurrentDictionary<string, bool>();

        public static void WarnOncePerUserOrDebug(this ILogger log, Exception exception, bool debug = false, Func<string> message = null, params object[] domainObjects)
        {
            var key = log.Name + "|" + string.Join("|", domainObjects ?? Array.Empty<object>());
            if (!debug && !Written.TryAdd(key, true))
            {
                return;
            }

            log.Warn(exception, message?.Invoke() ?? string.Empty);
        }

        public static void ClearUser() => Written.Clear();

        public static void ClearApp() => Written.Clear();
    }
}
