/*
 * GraphQL HTTP request with an Auth flag, a description and a hook that edits headers after the
 * HTTP message is built.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;

namespace Sydenor.Backend.Api.GraphQL
{
	public class SydenorGraphQLRequest : GraphQLHttpRequest
	{
		public bool Auth { get; set; } = false;
		
		public string Description { get; set; }
		
		public HttpRequestMessage RequestMessage { get; private set; }
		public Action<HttpRequestHeaders> HttpRequestHeadersChangeAction { get; set; }

		public override HttpRequestMessage ToHttpRequestMessage(GraphQLHttpClientOptions options, IGraphQLJsonSerializer serializer)
		{
			var request = base.ToHttpRequestMessage(options, serializer);
			
			// Runs after the base builds the message, so it can add or replace headers such as
			// Authorization.
			HttpRequestHeadersChangeAction?.Invoke(request.Headers);
			
			// Holds the message from the most recent build.
			RequestMessage = request;
			return request;
		}
	}
}
