/*
 * Times one piece of work from the moment its scope is created. Callers add payload properties and
 * intervals to the NLog event builder while the work runs. Dispose writes Duration and Member and
 * sends the event exactly once. HttpDurationLogScope adds helpers for queue wait, response status,
 * URL and exception on top of the same event.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using NLog;

namespace Sydenor.Backend.Logging.Metrics.Common
{
    /// <summary>
    /// Times a piece of work and writes the log event with its duration (ms), payload and named
    /// intervals once, when disposed.
    /// </summary>
    public class DurationLogScope : IIntervalDurationLogScope
    {
        private const string Duration = "Duration";
        private const string Member = "Member";

        /// <summary>
        /// The clock starts in the field initializer, so every duration counts from construction,
        /// not from first use.
        /// </summary>
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly string memberName;
        private bool finished;

        protected LogEventBuilder LogEventBuilder { get; }

        public DurationLogScope(LogEventBuilder leb, string memberName = "")
        {
            LogEventBuilder = leb;
            this.memberName = memberName;
        }

        protected TimeSpan FromStart() => stopwatch.Elapsed;

        public void AddPayloadParam<T>(string name, T value) => LogEventBuilder.Property(name, value);

        /// <summary>
        /// Intervals are measured from the start, not from the previous interval. An interval added
        /// at 120 ms, followed by Dispose at 300 ms, logs 120 for the interval and 300 for
        /// Duration.
        /// </summary>
        public void AddInterval(string name) => LogEventBuilder.Property(name, FromStart().TotalMilliseconds);

        protected virtual void OnFinish()
        {
        }

        public void Dispose()
        {
            // The flag makes a second Dispose do nothing, so the event is logged only once.
            if (finished)
            {
                return;
            }

            finished = true;
            // OnFinish runs before the final properties and the log call, so a subclass can still
            // add to the event.
            OnFinish();
            LogEventBuilder.Property(Duration, FromStart().TotalMilliseconds).Property(Member, memberName).Log();
        }
    }

    public class HttpDurationLogScope : DurationLogScope, IHttpDurationLogScope
    {
        public HttpDurationLogScope(LogEventBuilder leb, string memberName = "") : base(leb, memberName)
        {
        }

        public void WithRequestQueueFinished(string queueName)
        {
            AddInterval(MetricConstants.Intervals.InQueue);
            AddPayloadParam("Queue", queueName);
        }

        public void WithResponse(HttpResponseMessage responseMessage)
        {
            AddPayloadParam("StatusCode", (int)responseMessage.StatusCode);
            // A response without a request message logs a null Url rather than throwing.
            AddPayloadParam("Url", responseMessage.RequestMessage?.RequestUri?.ToString());
        }

        public void WithException(Exception ex) => LogEventBuilder.Exception(ex);
    }
}
