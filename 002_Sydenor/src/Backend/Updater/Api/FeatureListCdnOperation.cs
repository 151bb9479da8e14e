/*
 * Fetches the feature list for one app version from new_app_features/{appVersion}/features.json on
 * the CDN. A 404 response means no features: the validation customization skips the basic status
 * check for it, and parsing then returns an empty result instead of reading the body. All other
 * responses go through normal validation and parsing.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;

namespace Sydenor.Backend.Updater.Api
{
    public class FeatureListCdnOperation : BaseHttpApiOperation<CdnFeatureListResult>
    {
        public FeatureListCdnOperation(string appVersion, CancellationToken ct = default) :
            base(HttpMethod.Get, new(AppConfig.CdnUrl), $"new_app_features/{appVersion}/features.json", ct:ct)
        {
            ValidationHandlerBuilder.WithCustomization<BasicResponseValidator>(async (validator, response, token) =>
            {
                if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    return;
                }

                await validator.InvokeValidationAsync(response, token);
            });
        }

        protected override Task<CdnFeatureListResult> ParseResponseAsync(HttpResponseMessage response)
        {
            if (response != null && response.StatusCode == HttpStatusCode.NotFound)
            {
                return Task.FromResult(new CdnFeatureListResult());
            }

            return base.ParseResponseAsync(response);
        }
    }
}
