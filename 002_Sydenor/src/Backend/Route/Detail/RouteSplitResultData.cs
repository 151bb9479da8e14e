/*
 * A route leaderboard split as read from JSON: its name, its distance and the list of user results
 * for it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Route.Detail
{
    public class RouteSplitResultData
    {
        [JsonPropertyName("splitname")] public string Name;
        [JsonPropertyName("distance")] public double Distance;
        [JsonPropertyName("results")] public List<UserSplitResultData> UserResults;
    }
}
