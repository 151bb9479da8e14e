/*
 * Names the GraphQL operations; each one is a key passed to IGraphQLQueryProvider.GetQuery.
 */
namespace Sydenor.Backend.Api.GraphQL
{
    public enum GraphQLOperationName
    {
        GetEvent,
        GetChallenges,
        GetUserChallenges,
        RegisterUserToChallenge,
        UnregisterUserToChallenge
    }
}
