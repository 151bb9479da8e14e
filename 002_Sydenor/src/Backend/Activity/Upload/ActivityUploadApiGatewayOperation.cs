/*
 * Sends an activity to the /activities endpoint as an authenticated POST and returns the server's
 * activity id. The constructor prepares the whole request body. It prunes numeric timeseries keys,
 * serializes the activity to JSON without null properties, encodes it with ToBase64GzipString, and
 * attaches it as the single multipart part named file. ParseResponseAsync then reads activityId
 * from the JSON reply.
 */
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ContentSetup;
using Sydenor.Backend.Utils;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity.Upload
{
    /// <summary>
    /// Should be removed with removal of old activity upload. Do NOT use it for new features!
    /// </summary>
    [System.Obsolete("Should be removed with removal of old activity upload. Do NOT use it for new features!")]
    public class ActivityUploadApiGatewayOperation : BaseAuthApiGatewayOperation<string>
    {
        private const string FeatureUriPath = "/activities";

        public ActivityUploadApiGatewayOperation(ActivityData trainingActivity, CancellationToken cancellationToken = default, Http.IRetryHttpRequestAsyncPolicy retryPolicy = null) : base(HttpMethod.Post, FeatureUriPath, HttpCompletionOption.ResponseContentRead, retryPolicy, cancellationToken)
        {
            if (trainingActivity.Timeseries != null)
            {
                // Loops over a copy of the keys so entries can be removed from the dictionary
                // during the loop. Only keys that parse as integers are examined. Such a key is
                // dropped when it does not convert to a SydenorAttribute or converts to Distance,
                // while non-numeric keys are kept. The removal changes the ActivityData object the
                // caller passed in.
                trainingActivity.Timeseries.Keys.ToList().ForEach(k =>
                {
                    if (int.TryParse(k, out int parsedK))
                    {
                        if (!EnumUtils<SydenorAttribute>.TryConvert(k, out var attribute) || attribute == SydenorAttribute.Distance)
                        {
                            trainingActivity.Timeseries.Remove(k);
                        }
                    }
                });
            }

            var jsonOptions = JsonUtils.MakeCopy(options => options.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull);
            var json = trainingActivity.ToJSON(jsonOptions);

            var contentSetup = new MultipartFormDataContentSetup(null)
                .WithPart(new StringMultiPartFormPart("file", json.ToBase64GzipString(), null));

            SetMultipartFormDataBody(contentSetup);
        }

        /// <summary>
        /// Returns null when there is no response or content, or when the body does not yield a
        /// dictionary.
        /// </summary>
        protected override async Task<string> ParseResponseAsync(HttpResponseMessage response)
        {
            if (response != null && response.Content != null)
            {
                var dict = JsonUtils.ToDictionary(await response.Content.ReadAsStringAsync());
                if (dict != null)
                {
                    return Backend.Api.JsonConvertor.GetString(dict, "activityId");
                }
            }

            return null;
        }
    }
}
