namespace Sydenor.Backend.Logging.Datadog
{
    /// <summary>
    /// Fixed values used when shaping log entries for Datadog.
    /// </summary>
    public static class DatadogConstants
    {
        public const string DefaultServiceValue    = "sydenor-ar";
        public const string DefaultSourceValue     = "csharp";
        /// <summary>
        /// Reported as the logger version inside the logger attribute object.
        /// </summary>
        public const string DefaultLoggerVersion   = "5.1.4";
        public const string TargetName             = "datadog";
        public const string DefaultApiHost         = "datadoghq.eu";

        /// <summary>
        /// Each log send to Datadog has to have a json format, for attributes can be used other words that will be added to the json object.
        /// </summary>
        public static class Attributes
        {
            /// <summary>
            /// Tags will create searchable properties Log can be filtered by.
            /// </summary>
            public const string Tags = "ddtags";
            /// <summary>
            /// Source and service are top-level JSON keys Datadog reads to group logs.
            /// </summary>
            public const string Source = "ddsource";
            /// <summary>
            /// Attribute that will tell Datadog which service is the sender of the log. E.g. DatadogConstants.DefaultServiceValue, PF agent, Raw video service, Eventbus analytics service.
            /// </summary>
            public const string Service = "service";
            public const string Message = "message";
            public const string Status = "status";
            public const string Date = "date";
            public const string User = "user";
            /// <summary>
            /// Attribute serving as an ID of the machine the log came from
            /// </summary>
            public const string Hostname = "hostname";
            /// <summary>
            /// Attribute to encapsulate logger related metadata 
            /// </summary>
            public const string Logger = "logger";
            /// <summary>
            /// These keys sit inside the logger object, so "version" and "name" do not clash with
            /// top-level keys.
            /// </summary>
            public const string LoggerVersion = "version";
            public const string LoggerName = "name";
            public const string LoggerThreadName = "thread_name";
            public const string LoggerFinishedThreadName = "finished_thread_name";
            public const string LoggerMethodName = "method_name";
            public const string Duration = "duration";
            public const string Http = "http";
            public const string Error = "error";
            public const string ErrorKind = "kind";
            /// <summary>
            /// Nested under error, so it does not collide with the top-level message key.
            /// </summary>
            public const string ErrorMessage = "message";
            public const string ErrorStack = "stack";
            public const string Payload = "payload";
        }
    }
}
