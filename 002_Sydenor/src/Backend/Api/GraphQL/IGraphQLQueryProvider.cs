/*
 * Maps a GraphQLOperationName to its query string, with a separate Init step.
 */
namespace Sydenor.Backend.Api.GraphQL
{
    public interface IGraphQLQueryProvider
    {
        void Init();
        string GetQuery(GraphQLOperationName operationName);
    }
}
