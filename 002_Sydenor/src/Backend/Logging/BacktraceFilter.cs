/*
 * Decides whether an error report should be dropped instead of sent to Backtrace; ClientSkipReport
 * returns true to skip. With no exception, only the message text is tested against a list of known
 * network, rendering and plugin errors. With an exception, the checks run in order: its type, then
 * its string form against that list, then its stack trace. The stack-trace check also deduplicates
 * exceptions raised from Update, LateUpdate or FixedUpdate, using a static set shared by all
 * calls. Any error raised while filtering is logged, and the report is then sent.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Backtrace.Unity.Types;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.Backend.Logging
{
    public static class BacktraceFilter
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Holds stack trace plus message keys for Update-path exceptions already let through once.
        /// Nothing in this class removes entries.
        /// </summary>
        private static readonly HashSet<string> reportedUpdateExceptions = new HashSet<string>();

        /// <summary>
        /// Skips reports whose stack trace passes through FontUpdateTracker.RebuildForFont.
        /// </summary>
        private static readonly Regex ignoredByStacktrace = new Regex("(UnityEngine\\.UI\\.FontUpdateTracker\\.RebuildForFont)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);

        /// <summary>
        /// Each alternative may match anywhere in the text, ignoring case. Some entries are
        /// localised socket errors (Italian, Russian, Danish), so the same failure is caught
        /// whatever the system language.
        /// </summary>
        private static readonly Regex ignoredByMessage = new Regex(
            "(WebException:( Error:?)? (NameResolutionFailure|ConnectFailure|getting response stream|The request was canceled))" +
            "|(IOException: Unable to read data from the transport connection)" +
            "|(The remote server returned an error: \\(404\\) Not Found)" +
            "|(Error: SecureChannelFailure \\(Unable to read data from the transport connection: Network subsystem is down\\.\\))" +
            "|(The socket has been shut down)" +
            "|(The operation has timed out)" +
            "|(Connection timed out)" +
            "|(A task was canceled\\.)" +
            "|(Connection reset by peer)" +
            "|(A socket operation was attempted to an unreachable network)" +
            "|(A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond\\.)" +
            "|(The requested address is not valid in this context)" +
            "|(Network is unreachable)"+
            "|(No route to host)"+
            "|(A socket operation was attempted to an unreachable host\\.)"+
            "|(Tentativo di operazione del socket verso un host non raggiungibile\\.)"+
            "|(Попытка установить соединение была безуспешной)"+
            "|(En socket-handling blev forsøgt til en vært, der ikke kunne nås)" +
            "|(Got null handle from IDXGIResource::GetSharedHandle)"+
            "|(\\[AVProVideo\\] Error: Decode failed)" +
            "|(Unable to cast object of type 'RouteInfoData' to type 'IList'\\.)" +
            "|(<RI\\.Hid> Failed to create device file)" +
            "|(\\[3D WebView\\])", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);

        public static bool ClientSkipReport(ReportFilterType type, Exception e, string msg)
        {
            if (e == null)
            {
                // Without an exception only msg is tested, and a null or empty msg is never
                // skipped.
                return FilterByMessage(msg);
            }

            try
            {
                if (FilterByType(e))
                {
                    return true;
                }

                // Once an exception is present, the message filter runs on the exception's string
                // form, and the msg argument plays no part.
                var exceptionMessage = e.StrictToString(); 

                if (FilterByMessage(exceptionMessage))
                {
                    return true;
                }

                if (FilterByStackTrace(e))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failure inside any filter falls through to return false, so the report is
                // still sent.
                Log.Warn(ex, "Unable to filter Backtrace report: {Message}", ex.Message);
            }

            return false;
        }

        private static bool FilterByStackTrace(Exception e)
        {
            if (e.StackTrace == null)
            {
                return false;
            }

            // The cheap "Update" substring check runs first. Only the exact call forms, with or
            // without a space before the parentheses, take part in deduplication.
            if (e.StackTrace.Contains("Update"))
            {
                if (e.StackTrace.Contains(".Update()") || e.StackTrace.Contains(".Update ()") ||
                    e.StackTrace.Contains(".LateUpdate()") || e.StackTrace.Contains(".LateUpdate ()") ||
                    e.StackTrace.Contains(".FixedUpdate()") || e.StackTrace.Contains(".FixedUpdate ()") )
                {
                    // The first occurrence is recorded and not skipped here; an identical trace
                    // and message later returns true. For example, the same exception thrown every
                    // frame from a Foo.Update() method is reported once.
                    if (reportedUpdateExceptions.Contains(e.StackTrace + e.Message))
                    {
                        return true;
                    }

                    reportedUpdateExceptions.Add(e.StackTrace + e.Message);
                }
            }

            // A first occurrence can still be skipped if its trace matches the font-rebuild
            // pattern.
            return ignoredByStacktrace.IsMatch(e.StackTrace);
        }

        private static bool FilterByMessage(string message)
        {
            return !string.IsNullOrEmpty(message) && ignoredByMessage.IsMatch(message);
        }

        private static bool FilterByType(Exception e)
        {
            // TaskCanceledException derives from OperationCanceledException, so cancelled tasks
            // are skipped as well.
            return e is OperationCanceledException || e is UnityUnhandledException;
        }
    }
}
