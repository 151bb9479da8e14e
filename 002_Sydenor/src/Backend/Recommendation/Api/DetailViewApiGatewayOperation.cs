/*
 * Builds the POST that records a detail-view interaction with a recommended item. The JSON body
 * always holds itemId, and each optional value is added only when the caller supplies it. The
 * response is typed as object.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Recommendation.Api
{
	public class DetailViewApiGatewayOperation : BaseAuthApiGatewayOperation<object>
	{
		private const string Endpoint = "/recommendation/interactions/detail-view";

		public DetailViewApiGatewayOperation(
			string itemId,
			string recommendationId = default,
			int? durationInSeconds = default,
			System.DateTime? unixTimestamp = default,
			CancellationToken cancellationToken = default) 
			: base(HttpMethod.Post, Endpoint, cancellationToken)
		{
			// A 10-second timeout replaces the base timeout for this request.
			Timeout = System.TimeSpan.FromSeconds(10);

			var body = new Dictionary<string, object>
			{
				{ "itemId", itemId },
			};

			// A null or empty recommendation id leaves the key out of the body; it is not sent as
			// null or "".
			if (!string.IsNullOrEmpty(recommendationId))
			{
				body["recommendationId"] = recommendationId;
			}

			if (durationInSeconds.HasValue)
			{
				// The nullable int is boxed as it is, so the key is present only when HasValue is
				// true.
				body["durationInSeconds"] = durationInSeconds;
			}

			if (unixTimestamp.HasValue)
			{
				// The DateTime is converted with ToUnixTimestamp; a null timestamp omits the key.
				body["unixTimestamp"] = unixTimestamp.Value.ToUnixTimestamp();
			}

			SetJsonBody(body);
		}
	}
}
