/*
 * Base for typed GraphQL operations. The constructor looks up the query text once, and each
 * SendAsync builds a new request from that text, the subclass variables, the operation name and
 * the optional header action, then sends it with the cancellation token captured at construction.
 * Subclasses add variables through PrepareVariables and change the request through BuildRequest.
 */
using System;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Api.GraphQL
{
	public abstract class BaseGraphQLOperation<TResponse>
	{
		private readonly CancellationToken cancellationToken;
		private readonly GraphQLOperationName operationName;
		private readonly string query;
		private readonly string description;

		protected BaseGraphQLOperation(GraphQLOperationName operationName, IGraphQLQueryProvider queriesProvider,CancellationToken cancellationToken, string description = null)
		{
			var queryProvider = queriesProvider ?? throw new ArgumentNullException(nameof(queriesProvider));
			this.operationName = operationName;
			// GetQuery throws KeyNotFoundException when the query is not loaded, so the provider
			// must be initialized before any operation is constructed.
			this.query = queryProvider.GetQuery(operationName);
			this.cancellationToken = cancellationToken;
			this.description = description;
		}

		/// <summary>
		/// Copied into every request that BuildRequest builds; SydenorGraphQLRequest runs it on the
		/// outgoing headers.
		/// </summary>
		protected Action<HttpRequestHeaders> HttpRequestHeadersChangeAction { get; set; }

		public virtual async Task<TResponse> SendAsync(ISydenorGraphQLClient client)
		{
			return await client.SendAsync<TResponse>(BuildRequest(), cancellationToken);
		}

		protected virtual object PrepareVariables()
		{
			// Default of an object with no members; operations that take arguments override this.
			return new object();
		}

		protected virtual SydenorGraphQLRequest BuildRequest()
		{
			return new SydenorGraphQLRequest
			{
				Query = this.query,
				Variables = PrepareVariables(),
				OperationName = operationName.ToString(),
				Description = description,
				HttpRequestHeadersChangeAction = HttpRequestHeadersChangeAction
			};
		}
	}
}
