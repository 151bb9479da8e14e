// Stand-in for Backtrace.Unity (error-reporting client): builds reports and posts them as JSON to the submission URL.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Backtrace.Unity.Model;
using Backtrace.Unity.Types;

namespace Backtrace.Unity.Types
{
    /// <summary>
    /// Builds error reports from a message or an exception, turns the captured stack frames into a
    /// frame list, and lets a SkipReport callback drop each report based on its type. The client
    /// then merges its own attributes with the report's, sends the result as JSON without waiting
    /// for it, and ignores any failure to deliver it.
    /// </summary>
    [Flags]
    public enum ReportFilterType
    {
        None = 0,
        Message = 1,
        Exception = 2,
        UnhandledException = 4,
        Hang = 8,
        Error = 16
    }
}

namespace Backtrace.Unity.Model
{
    public class BacktraceUnhandledException : Exception
    {
        private readonly string stackTrace;

        public BacktraceUnhandledException(string message, string stackTrace) : base(message)
        {
            this.stackTrace = stackTrace;
        }

        public override string StackTrace => stackTrace;
    }

    public class BacktraceStackFrame
    {
        public string FunctionName { get; set; }
        public string FileName { get; set; }
        public int Line { get; set; }
    }

    public class BacktraceStackTrace : List<BacktraceStackFrame>
    {
        // Drops the frames of the logging pipeline that only carried the report to the client.
        public void CleanUp() => RemoveAll(f => f.FunctionName == null ||
                                                f.FunctionName.StartsWith("NLog.") ||
                                                f.FunctionName.StartsWith("Backtrace."));
    }

    public class BacktraceReport
    {
        public BacktraceReport(string message, Dictionary<string, string> attributes = null, List<string> attachmentPaths = null)
            : this(null, message, attributes, attachmentPaths, new StackTrace(1, true))
        {
        }

        public BacktraceReport(Exception exception, Dictionary<string, string> attributes = null, List<string> attachmentPaths = null)
            : this(exception, exception?.Message, attributes, attachmentPaths, exception is BacktraceUnhandledException ? null : new StackTrace(exception, true))
        {
        }

        private BacktraceReport(Exception exception, string message, Dictionary<string, string> attributes, List<string> attachmentPaths, StackTrace trace)
        {
            Exception = exception;
            Message = message;
            Attributes = attributes ?? new Dictionary<string, string>();
            AttachmentPaths = attachmentPaths ?? new List<string>();
            if (trace != null)
                DiagnosticStack.AddRange(trace.GetFrames().Select(f => new BacktraceStackFrame
                {
                    FunctionName = f.GetMethod() is { } m ? $"{m.DeclaringType?.FullName}.{m.Name}" : null,
                    FileName = f.GetFileName(),
                    Line = f.GetFileLineNumber()
                }));
        }

        public Guid Uuid { get; } = Guid.NewGuid();
        public DateTime Timestamp { get; } = DateTime.UtcNow;
        public Exception Exception { get; }
        public string Message { get; }
        public Dictionary<string, string> Attributes { get; }
        public List<string> AttachmentPaths { get; }
        public BacktraceStackTrace DiagnosticStack { get; } = new BacktraceStackTrace();
    }
}

namespace Backtrace.Unity
{
    public class BacktraceClient
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Here the client is built directly from a URL, while the Backtrace Unity client is a
        /// Unity component set up from a configuration.
        /// </summary>
        public BacktraceClient(Uri submissionUrl)
        {
            SubmissionUrl = submissionUrl;
        }

        public Uri SubmissionUrl { get; }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        // Returns true to drop a report before it is sent.
        public Func<ReportFilterType, Exception, string, bool> SkipReport { get; set; }

        public void Send(BacktraceReport report)
        {
            var type = report.Exception == null ? ReportFilterType.Message
                : report.Exception is BacktraceUnhandledException ? ReportFilterType.UnhandledException : ReportFilterType.Exception;
            if (SkipReport != null && SkipReport(type, report.Exception, report.Message)) return;
            _ = PostAsync(report);
        }

        private async Task PostAsync(BacktraceReport report)
        {
            // The report's attachment paths are never sent in this stub, unlike Backtrace, which
            // uploads attachments along with the report.
            var attributes = new Dictionary<string, string>(Attributes);
            foreach (var pair in report.Attributes) attributes[pair.Key] = pair.Value;
            attributes["error.message"] = report.Message;
            var body = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["uuid"] = report.Uuid.ToString(),
                ["timestamp"] = new DateTimeOffset(report.Timestamp).ToUnixTimeSeconds(),
                ["lang"] = "csharp",
                ["agent"] = "backtrace-unity",
                ["classifiers"] = new[] { report.Exception?.GetType().Name ?? "Message" },
                ["attributes"] = attributes,
                ["mainThread"] = "main",
                ["threads"] = new Dictionary<string, object>
                {
                    ["main"] = new Dictionary<string, object>
                    {
                        ["name"] = "main",
                        ["fault"] = true,
                        ["stack"] = report.DiagnosticStack.Select(f => new Dictionary<string, object>
                        {
                            ["funcName"] = f.FunctionName, ["path"] = f.FileName, ["line"] = f.Line
                        }).ToList()
                    }
                }
            });
            try
            {
                using var content = new StringContent(body, Encoding.UTF8, "application/json");
                using var _ = await Http.PostAsync(SubmissionUrl, content);
            }
            catch (Exception)
            {
                // A report that cannot be delivered is dropped; the logger must not fail.
            }
        }
    }
}
