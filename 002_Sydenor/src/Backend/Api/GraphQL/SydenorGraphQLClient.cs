/*
 * Sends SydenorGraphQLRequest objects through the wrapped GraphQL client and turns a null response
 * or GraphQL errors into exceptions. For requests marked Auth it first fetches an access token and
 * adds it as a bearer header. A metric scope records the request and, before it closes, either the
 * response or the exception.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using NLog;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Logging.Metrics;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Api.GraphQL
{
	public class SydenorGraphQLClient : ISydenorGraphQLClient
	{
		#region Dependencies

		private readonly ICancellationTokenProvider cancellationTokenProvider;
		private readonly IGraphQLClient client;
		private readonly IOAuthTokenProvider oAuthTokenProvider;
		private readonly IMetricManager metricManager;

		#endregion

		#region Private fields

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		#endregion Private fields

		#region Public methods

		public SydenorGraphQLClient(IGraphQLClient client,
			ICancellationTokenProvider cancellationTokenProvider,
			IOAuthTokenProvider oAuthTokenProvider,
			IMetricManager metricManager)
		{
			this.client = client;
			this.cancellationTokenProvider = cancellationTokenProvider;
			this.oAuthTokenProvider = oAuthTokenProvider;
			this.metricManager = metricManager;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Disposes the wrapped client only when it is a GraphQLHttpClient; other implementations
		/// are left alone.
		/// </summary>
		public void Dispose()
		{
			if (client is GraphQLHttpClient httpClient)
			{
				httpClient.Dispose();
			}
		}

		public async Task<T> SendAsync<T>(SydenorGraphQLRequest request, CancellationToken cancellationToken)
		{
			if (request.Auth)
			{
				await SetAuth(request);
			}

			// The scope is disposed when the method exits, whether it returns or throws.
			using var _ = this.metricManager.CreateGraphQLDurationMetricScope(
					Log.ForInfoEvent()
						.Message("GraphQL request finished! Operation: {Operation}", request.OperationName),
					nameof(SendAsync));
			_.WithRequest(request);
			try
			{
				if (request.Query.IsNullOrEmpty())
				{
					throw new NullReferenceException($"The query must not be empty! Op: {request.OperationName}");
				}

				var response = await this.client.SendQueryAsync<T>(request, cancellationToken);
				if (response == null)
				{
					throw new Exception($"The response should never be null! Op: {request.OperationName}");
				}

				// A result that has data but also errors still counts as a failure.
				if (!response.Errors.IsNullOrEmpty())
				{
					// Each GraphQL error message becomes one inner exception of the
					// AggregateException.
					throw new AggregateException(response.Errors?.Select(error => new Exception(error.Message)));
				}

				_.WithHttpInfo(request);
				_.WithResponse();
				return response.Data;
			}
			catch (Exception e)
			{
				_.WithHttpInfo(request);
				_.WithException(e);
				throw;
			}
		}

		private async Task SetAuth(SydenorGraphQLRequest request)
		{
			// The token fetch uses the user-operation token from the provider, not the token
			// passed to SendAsync.
			var accessToken = cancellationTokenProvider.GetUserOperationToken();
			var token = await this.oAuthTokenProvider.GetAccessTokenAsync(cancellationToken: accessToken);
			// Added with +=, so a header action already set by the operation still runs; the token
			// value is captured when this line runs.
			request.HttpRequestHeadersChangeAction += headers =>
				headers.Authorization = new("Bearer", token);
		}

		#endregion
	}
}
