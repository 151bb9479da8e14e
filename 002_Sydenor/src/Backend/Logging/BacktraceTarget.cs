/*
 * An NLog target registered as "Backtrace". It renders each event with its layout and routes it by
 * level: Trace, Info and Warn go only to the Unity console, as does Debug in debug builds. Other
 * events become Backtrace reports and are also echoed to the console as warnings. Setting Disabled
 * makes Write do nothing.
 */
using System;
using Backtrace.Unity.Model;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using PeldaRia.Configurations;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Logging
{
    [Target("Backtrace")]
    public class BacktraceTarget : TargetWithLayout, IUsesStackTrace
    {
        private const string LayoutDefault = "${level:uppercase=true} ${logger} - ${message}${onexception:${newline}}${exception:toString}";

        private readonly Backtrace.Unity.BacktraceClient backtraceClient;
        private IBuildConfig buildConfig;

        public bool Disabled { get; set; }

        public BacktraceTarget(Backtrace.Unity.BacktraceClient client, IBuildConfig bconfig)
        {
            if (client == null || bconfig == null)
            {
                // Both the client and the build config are required, because Write uses both.
                throw new ArgumentNullException();
            }

            this.backtraceClient = client;
            this.buildConfig = bconfig;

            Layout = LayoutDefault;
        }

        protected override void Write(LogEventInfo logEvent)
        {
            if (Disabled)
            {
                return;
            }
            
            var message = Layout.Render(logEvent);

            // Because && binds tighter than ||, Trace always goes to the console, while Debug goes
            // there only when the build config reports a debug build.
            if (buildConfig.IsDebug && logEvent.Level == LogLevel.Debug ||
                logEvent.Level == LogLevel.Trace)
            {
                Debug.Log(message);
                return;
            }

            if ((logEvent.Level == LogLevel.Info))
            {
                Debug.Log(message);
                return;
            }

            if ((logEvent.Level == LogLevel.Warn))
            {
                Debug.LogWarning(message);
                return;
            }
            
            BacktraceReport report;
            // A "TaskScheduler UnhandledException" event that carries an exception is wrapped as
            // an unhandled exception, built from the log message and that exception's stack trace.
            // Events without an exception are sent as the rendered text, and any other exception
            // is sent as itself.
            if (logEvent.Exception != null && logEvent.Message.StartsWith("TaskScheduler UnhandledException"))
            {
                report = new BacktraceReport(new BacktraceUnhandledException(logEvent.Message, logEvent.Exception.StackTrace));
            }
            else if (logEvent.Exception == null)
            {
                report = new BacktraceReport(message, null, null);
            }
            else
            {
                report = new BacktraceReport(logEvent.Exception, null, null);
            }
            report.DiagnosticStack.CleanUp();
            backtraceClient.Send(report);
            // After sending, the rendered message is also written to the Unity console as a
            // warning.
            Debug.LogWarning(message);
        }
        
        public StackTraceUsage StackTraceUsage
        {
            // Asks NLog to capture the call site and its class name, so layouts using call-site
            // data have values.
            get { return StackTraceUsage.WithCallSite | StackTraceUsage.WithCallSiteClassName; }
        }
    }
}
