/*
 * A refresh hook that loads translations at most once per UpdatePeriod and installs them into the
 * shared I18n instance.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Translation;
using PeldaRia.Logging;

namespace Sydenor.Backend.Translation
{
    /// <summary>
    /// Loads the texts from the back end at the first refresh and then once an hour; a failed
    /// load is tried again at the next refresh.
    /// </summary>
    [UsedImplicitly]
    public class I18nUpdateManager : IRefreshable
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly TimeSpan UpdatePeriod = TimeSpan.FromHours(1);

        private readonly IHttpRequestManager requestManager;
        /// <summary>
        /// MinValue makes the first refresh always due.
        /// </summary>
        private DateTime lastUpdateUtc = DateTime.MinValue;
        private bool running;

        public I18nUpdateManager(IHttpRequestManager requestManager)
        {
            this.requestManager = requestManager;
        }

        public async Task RefreshAsync()
        {
            // The flag stops a refresh from starting while an earlier one is still awaiting its
            // response.
            if (running || DateTime.UtcNow - lastUpdateUtc < UpdatePeriod)
                return;
            running = true;
            try
            {
                var translations = await new TranslationsGatewayApiOperation().SendAsync(requestManager, QueueId.ServiceRequests);
                // lastUpdateUtc moves only on a non-null result, so a null result, like an
                // exception, leaves the next refresh due.
                if (translations != null)
                {
                    I18n.Instance.SetTranslations(translations);
                    lastUpdateUtc = DateTime.UtcNow;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers of RefreshAsync never see them.
                Log.Warn(e, "Translations update failed: {Message}", e.Message);
            }
            finally
            {
                running = false;
            }
        }
    }
}
