using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using NLog;

namespace PeldaRia.Logging
{
    /// <summary>
    /// Hands out NLog loggers named after the class that asks for them.
    /// </summary>
    public static class SydenorLogger
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetLogger()
        {
            var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            // Lambdas and iterators live in compiler-made nested types; the logger is named after the outer class.
            while (type != null && type.IsNested && type.Name.StartsWith("<", StringComparison.Ordinal))
            {
                type = type.DeclaringType;
            }
            return GetLogger(type);
        }

        public static ILogger GetLogger(Type type) => LogManager.GetLogger(type?.FullName ?? nameof(SydenorLogger));

        public static ILogger GetLogger(object owner) => GetLogger(owner?.GetType());

        public static ILogger GetLogger(string name) => LogManager.GetLogger(name);
    }

    public static class LoggerName
    {
        public const string Analytics = "Analytics";
    }

    public static class LoggerExtensions
    {
        private static readonly ConcurrentDictionary<string, bool> Logged = new ConcurrentDictionary<string, bool>();
        private static readonly ILogger Silent = LogManager.CreateNullLogger();

        /// <summary>
        /// The logger the first time this logger is asked with these keys, a logger that writes nothing after.
        /// </summary>
        public static ILogger Once(this ILogger logger, params object[] keys)
        {
            var key = logger.Name + "|" + string.Join("|", keys ?? Array.Empty<object>());
            return Logged.TryAdd(key, true) ? logger : Silent;
        }

        /// <summary>
        /// Forgets what was logged once, so it is logged again.
        /// </summary>
        public static void ClearOnce() => Logged.Clear();

        /// <summary>Adds how long the logged step took, as the event's Duration property.</summary>
        public static LogEventBuilder WithDuration(this LogEventBuilder builder, TimeSpan duration) =>
            builder.Property("Duration", duration);

        /// <summary>
        /// The logger the first time in the app's run that it is asked with these keys, null after.
        /// </summary>
        public static ILogger OncePerApp(this ILogger logger, params object[] keys) =>
            logger.Once(keys) == Silent ? null : logger;

        /// <summary>
        /// Logs an error once in the app's run for these keys, or every time while debugging.
        /// </summary>
        public static void ErrorOncePerAppOrDebug(this ILogger logger, Exception exception, bool debug, Func<string> message, params object[] keys) =>
            (debug ? logger : logger.OncePerApp(keys))?.Error(exception, message());

        /// <summary>
        /// Logs a warning once for these keys while the app runs for its user, or every time while debugging.
        /// </summary>
        public static void WarnOncePerUserOrDebug(this ILogger logger, Exception exception, bool debug = false, Func<string> message = null, params object[] domainObjects) =>
            (debug ? logger : logger.OncePerApp(domainObjects))?.Warn(exception, message?.Invoke());
    }
}
