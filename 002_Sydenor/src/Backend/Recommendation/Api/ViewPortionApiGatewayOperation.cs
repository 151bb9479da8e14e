/*
 * Builds the POST that reports what portion of an item was viewed within a session. The body
 * always holds itemId, portion and sessionId, and adds recommendationId and unixTimestamp only
 * when they are present.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Recommendation.Api
{
	public class ViewPortionApiGatewayOperation : BaseAuthApiGatewayOperation<object>
	{
		private const string Endpoint = "/recommendation/interactions/view-portion";

		public ViewPortionApiGatewayOperation(
			string itemId,
			double portion,
			string sessionId,
			string recommendationId = default,
			System.DateTime? unixTimestamp = default,
			CancellationToken cancellationToken = default)
			: base(HttpMethod.Post, Endpoint, cancellationToken)
		{
			// Requests use a 10-second timeout.
			Timeout = System.TimeSpan.FromSeconds(10);

			// The portion double and sessionId go into the body unchecked, even when sessionId is
			// null.
			var body = new Dictionary<string, object>
			{
				{ "itemId", itemId },
				{ "portion", portion },
				{ "sessionId", sessionId }
			};

			// A null or empty recommendation id is left out of the body.
			if (!string.IsNullOrEmpty(recommendationId))
			{
				body["recommendationId"] = recommendationId;
			}

			if (unixTimestamp.HasValue)
			{
				// The DateTime is converted through ToUnixTimestamp; a null value omits the key.
				body["unixTimestamp"] = unixTimestamp.Value.ToUnixTimestamp();
			}

			SetJsonBody(body);
		}
	}
}
