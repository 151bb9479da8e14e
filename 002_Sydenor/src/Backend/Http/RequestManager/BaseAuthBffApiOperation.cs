/*
 * Base class for operations that call the BFF API with an OAuth token. The base URL comes from
 * AppConfig.BffApiUrl, and every instance adds the auth validators. CreateOperation attaches the
 * token container set by SetAuthToken and then the queued headers, so SetAuthToken has to run
 * before the request manager builds the operation. SendAsync adds one recovery path for an invalid
 * OAuth2 grant.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.RequestManager
{
	public abstract class BaseAuthBffApiOperation<T> : BaseHttpApiOperation<T>, IAuthApiGatewayOperation
	{
		private IOAuthTokenContainer oAuthTokenContainer;

		protected BaseAuthBffApiOperation(
			HttpMethod method,
			string endpointPath,
			HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
			IRetryHttpRequestAsyncPolicy retryPolicy = null,
			CancellationToken cancellationToken = default)
			: base(method,
				AppConfig.BffApiUrl,
				endpointPath,
				completionOption,
				retryPolicy,
				cancellationToken)
		{
			// Add authorization error validator
			this.ValidationHandlerBuilder.WithAuthValidators();
		}

		/// <summary>
		/// Shorthand that reads the full response content and uses no retry policy.
		/// </summary>
		protected BaseAuthBffApiOperation(
			HttpMethod method,
			string endpointPath,
			CancellationToken cancellationToken = default)
			: this(method,
				endpointPath,
				HttpCompletionOption.ResponseContentRead,
				null,
				cancellationToken)
		{
		}

		public void SetAuthToken(IOAuthTokenContainer token)
		{
			this.oAuthTokenContainer = token;
		}

		public override IHttpRequestOperation CreateOperation()
		{
			var baseOperation = base.CreateOperation();
			baseOperation.TokenContainer = this.oAuthTokenContainer;

			this.AddAllHeaders(baseOperation);

			return baseOperation;
		}

		/// <inheritdoc />
		public override async Task<T> SendAsync(IHttpRequestManager requestManager, QueueId queueId)
		{
			// On OAuth2InvalidGrantException the grant token is invalidated and the operation is
			// queued once more. The second attempt sits outside the try, so a repeated failure
			// reaches the caller.
			try
			{
				return await SendAsync(() => requestManager.AddOperation(this, queueId));
			}
			catch (OAuth2InvalidGrantException)
			{
				// Without a token container there is nothing to invalidate, so the original
				// exception is rethrown.
				if (oAuthTokenContainer == null)
				{
					throw;
				}

				oAuthTokenContainer.InvalidateGrantToken();

				return await SendAsync(() => requestManager.AddOperation(this, queueId));
			}
		}
		
		public void SetAuthHttpOperation(IOAuthTokenContainer token)
		{
			this.SetAuthToken(token);
		}

		public void SetLangHeader(string lang)
		{
			// TryParseAdd skips a value it cannot parse instead of throwing, so a malformed
			// language tag just leaves the header out.
			this.headersAddActions.Add(h => h.AcceptLanguage.TryParseAdd(lang));
		}
	}
}
