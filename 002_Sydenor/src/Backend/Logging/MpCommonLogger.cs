using LiteNetLib;
using MPCommon.Loggers;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Logging
{
    /// <summary>
    /// Writes the shared multiplayer library's log lines (LiteNetLib format strings) to the app's log.
    /// </summary>
    public class MpCommonLogger : IMpLogger
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger("MPCommon");

        public void WriteNet(NetLogLevel level, string str, params object[] args)
        {
            var logLevel = level switch
            {
                NetLogLevel.Error => LogLevel.Error,
                NetLogLevel.Warning => LogLevel.Warn,
                NetLogLevel.Info => LogLevel.Info,
                _ => LogLevel.Trace,
            };
            Log.Log(logLevel, args == null || args.Length == 0 ? str : string.Format(str, args));
        }
    }
}
