using System;
using System.Reflection;
using NLog;

namespace PeldaRia.Utils
{
    public static class ExceptionUtils
    {
        /// <summary>
        /// The full text of the exception (type, message, inner exceptions, stack trace); never throws.
        /// </summary>
        public static string StrictToString(this Exception exception)
        {
            if (exception == null) return "null";
            try
            {
                return exception.ToString();
            }
            catch (Exception)
            {
                return exception.GetType().FullName + ": " + exception.Message;
            }
        }

        /// <summary>
        /// Calls each subscriber of the handler in turn; one that throws is logged and the rest still run.
        /// </summary>
        public static void SafeInvoke(this Delegate handler, object[] args, ILogger log) => SafeInvoke(handler?.GetInvocationList(), args, log);

        public static void SafeInvoke<T>(this WeakEvent<T> handler, object[] args, ILogger log) where T : Delegate => SafeInvoke(handler?.GetInvocationList(), args, log);

        private static void SafeInvoke(Delegate[] subscribers, object[] args, ILogger log)
        {
            if (subscribers == null) return;
            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    var cause = e is TargetInvocationException { InnerException: { } inner } ? inner : e;
                    log?.Error(cause, "Event handler {Handler} failed: {Message}", subscriber.Method.Name, cause.Message);
                }
            }
        }
    }
}
