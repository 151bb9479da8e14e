/*
 * Watches a task that the caller does not await. Every public overload funnels into Run, an async
 * void method that awaits the task and then runs an optional success action. A cancellation is
 * logged at debug level and any other failure at error level; either exception then goes to
 * onException, after which onFinally runs. A throw from either callback is logged and goes no
 * further.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;

namespace PeldaRia.Utils.Threading
{
    /// <summary>
    /// Runs a task without awaiting it: its failure is logged (and handed to onException) instead of
    /// being lost. Continuations run on the caller's synchronization context.
    /// </summary>
    public static class SafeAsyncCallExtension
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger(typeof(SafeAsyncCallExtension));

        /// <summary>
        /// The string is only the name logged for this call; no callbacks are attached.
        /// </summary>
        public static void AsyncCall(this Task task, string logMethod) => AsyncCall(task, null, null, logMethod);

        /// <summary>
        /// The action runs after the task completes, and its method name labels the log; a null
        /// action leaves that name null.
        /// </summary>
        public static void AsyncCall(this Task task, Action action) => Run(task, action, null, null, action?.Method.Name);

        public static void AsyncCall(this Task task, Action<Exception> onException = null, Action onFinally = null,
            [CallerMemberName] string caller = null) =>
            Run(task, null, onException, onFinally, caller);

        public static void AsyncCall<T>(this Task<T> task, Action<Exception> onException = null, Action onFinally = null,
            [CallerMemberName] string caller = null) =>
            Run(task, null, onException, onFinally, caller);

        private static async void Run(Task task, Action onSuccess, Action<Exception> onException, Action onFinally, string caller)
        {
            // A null task ends here without calling onFinally.
            if (task == null)
            {
                return;
            }

            try
            {
                await task;
                // A throw from onSuccess lands in the general catch below and is logged as a
                // failure of the call.
                onSuccess?.Invoke();
            }
            catch (OperationCanceledException e)
            {
                Log.Debug("Async call {Caller} canceled", caller);
                Handle(onException, e, caller);
            }
            catch (Exception e)
            {
                Log.Error(e, "Async call {Caller} failed: {Message}", caller, e.Message);
                Handle(onException, e, caller);
            }
            finally
            {
                try
                {
                    onFinally?.Invoke();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Async call {Caller}: finally action failed", caller);
                }
            }
        }

        private static void Handle(Action<Exception> onException, Exception exception, string caller)
        {
            try
            {
                onException?.Invoke(exception);
            }
            catch (Exception e)
            {
                Log.Error(e, "Async call {Caller}: exception handler failed", caller);
            }
        }
    }
}
