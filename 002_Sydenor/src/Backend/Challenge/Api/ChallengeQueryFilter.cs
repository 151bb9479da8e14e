/*
 * Turns an optional challenge state into GraphQL variables, sending its lower-cased enum name as
 * filter, or null when no state is set.
 */
using System;
using System.Text.Json.Serialization;
using Sydenor.Backend.Api.GraphQL;

namespace Sydenor.Backend.Challenge.Api
{
    public class ChallengeQueryFilter
    {
        public Models.ChallengeState? State { get; set; }

        public object ToVariables() => new
        {
            filter = State?.ToString().ToLower(),
        };
    }
}
