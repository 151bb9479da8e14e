using PeldaRia.Logging;

namespace Sydenor.Backend.Logging
{
    /// <summary>
    /// Forgets the messages logged once (LoggerExtensions.Once and its kin) when the app version
    /// changes, for the app and for its user.
    /// </summary>
    public static class LogOnceExtension
    {
        public static void ClearUser() => LoggerExtensions.ClearOnce();

        public static void ClearApp() => LoggerExtensions.ClearOnce();
    }
}
