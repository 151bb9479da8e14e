/*
 * GraphQL operation that asks for a bearer token and retries once after an invalid-grant failure,
 * if a token container has been set.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.OAuth2;

namespace Sydenor.Backend.Api.GraphQL
{
	public abstract class BaseAuthGraphQLOperation<T> : BaseGraphQLOperation<T>
	{
		/// <summary>
		/// Without a container, set through SetAuthToken, the catch block rethrows and the retry does
		/// not run.
		/// </summary>
		private IOAuthTokenContainer tokenContainer;

		protected BaseAuthGraphQLOperation(GraphQLOperationName operationName, IGraphQLQueryProvider queriesProvider, CancellationToken cancellationToken, string description = null)
			: base(operationName, queriesProvider, cancellationToken, description)
		{
		}

		public void SetAuthToken(IOAuthTokenContainer token) => tokenContainer = token;

		/// <summary>
		/// base.SendAsync calls BuildRequest again, so the retry builds a new request and fetches a
		/// new token. A second OAuth2InvalidGrantException from the retry is not caught.
		/// </summary>
		public override async Task<T> SendAsync(ISydenorGraphQLClient client)
		{
			try
			{
				return await base.SendAsync(client);
			}
			catch (OAuth2InvalidGrantException)
			{
				if (tokenContainer == null)
				{
					throw;
				}
				tokenContainer.InvalidateGrantToken();
				return await base.SendAsync(client);
			}
		}


		protected override SydenorGraphQLRequest BuildRequest()
		{
			var request = base.BuildRequest();
			// Makes SydenorGraphQLClient run SetAuth and add the Authorization header before it
			// sends.
			request.Auth = true;
			return request;
		}
	}
}
