/*
 * Optional user challenge status used to narrow a user challenges query.
 */
using System.Text.Json.Serialization;
using Sydenor.Backend.Api.GraphQL;
using Sydenor.Backend.Challenge.Api;

namespace Sydenor.Backend.Challenge.Api
{
    public class UserChallengeQueryFilter
    {
        public Models.UserChallengeStatus? Status { get; set; }
    }
}
