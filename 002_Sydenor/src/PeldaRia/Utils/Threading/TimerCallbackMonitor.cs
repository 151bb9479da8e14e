using System;
using System.Threading;
using NLog;
using PeldaRia.Logging;

namespace PeldaRia.Utils.Threading
{
    /// <summary>
    /// A timer callback that logs what the callback throws, so a failing tick does not end the process.
    /// </summary>
    public class TimerCallbackMonitor
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger(typeof(TimerCallbackMonitor));

        private readonly TimerCallback callback;

        public TimerCallbackMonitor(TimerCallback callback)
        {
            this.callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        public static implicit operator TimerCallback(TimerCallbackMonitor monitor) => monitor.Invoke;

        private void Invoke(object state)
        {
            try
            {
                callback(state);
            }
            catch (Exception e)
            {
                Log.Error(e, "Timer callback {Callback} failed: {Message}", callback.Method.Name, e.Message);
            }
        }
    }
}
