/*
 * Builds a GraphQL HTTP client with Newtonsoft JSON serialization for the endpoint given in
 * AppConfig.
 */
using System;
using System.Net.Http;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Api.GraphQL
{
	public class InternalGraphQLClientFactory
	{
		public static global::GraphQL.Client.Abstractions.IGraphQLClient CreateStandardClient() {
			// new Uri throws if this value is null or not a valid absolute URI.
			var endpoint = AppConfig.GraphQLEndpoint;
			
			return new GraphQLHttpClient( new GraphQLHttpClientOptions
			{
				EndPoint = new Uri(endpoint),
			}, new NewtonsoftJsonSerializer());
		}
	}
}
