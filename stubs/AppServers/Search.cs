// Part of the server stand-in (see Program.cs): the BFF's route and workout searches. They read every route and workout the
// BFF serves by id (data/bff/routes/<id>.json, data/bff/workouts/<id>.json, the user's own and the workouts imported this
// run), keep those that match the values the app sends (text in the name, ranges, countries, tags: one of each tag group
// asked for, creators, content source, AR) and answer a page of them as tiles, sorted as asked (what a route lacks is left
// out of its tile). An unfiltered first page of routes asks the app to put its local collections in front.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Sydenor.AppServers
{
    public sealed partial class Bff
    {
        // Query values that are not filters: with only these (or empty, false), a route search is unfiltered.
        private static readonly HashSet<string> NoFilters = new HashSet<string> { "contentSource", "includeNonAR", "searchForWorkout", "skip", "take", "sortBy", "sortOrder" };

        /// <summary>
        /// Answers the request when it is a search; false leaves it to the other rules.
        /// </summary>
        private async Task<bool> AnswerSearch(HttpContext context, Route route, string user)
        {
            var query = context.Request.Query;
            double? Number(string name) => double.TryParse(query[name], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
            string[] Values(string name) => query[name].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            bool Flag(string name) => bool.TryParse(query[name], out var b) && b;
            bool Within(JsonNode value, string min, string max) =>
                Number(min) == null && Number(max) == null || value is JsonValue && (double)value is var v && (Number(min) is not { } lo || v >= lo) && (Number(max) is not { } hi || v <= hi);
            var term = query["searchTerm"].ToString().Trim();
            bool Named(JsonNode item) => ((string)item["name"] ?? "").Contains(term, StringComparison.OrdinalIgnoreCase);
            bool Own(JsonNode item) => (string)item["createdBy"]?["firebaseUid"] is var creator && (creator == null || creator == user);
            bool Official(JsonNode item) => (string)item["createdBy"]?["firebaseUid"] is { } creator && data.Accounts().All(a => a.FirebaseUid != creator);

            switch (route.Method + " " + route.Template)
            {
                case "GET routes/search":
                case "GET routes/search/list":
                    var creators = Values("createdBy").Concat(Flag("createdByMe") ? new[] { user } : Array.Empty<string>())
                        .Concat(Flag("createdByFriends") ? Friends(user).Select(f => (string)f?["firebaseUid"]) : Array.Empty<string>()).ToList();
                    var routes = Served(user, "routes").Where(r => Named(r) &&
                            Within(r["distanceMeters"], "minDistance", "maxDistance") && Within(r["ascendedMeters"], "minAscended", "maxAscended") &&
                            Within(r["estimatedTimeSeconds"], "minEta", "maxEta") && Within(r["slope"]?["maxPercent"], "minMaxSlope", "maxMaxSlope") &&
                            Within(r["slope"]?["avgPercent"], "minAvgSlope", "maxAvgSlope") && Within(r["startLocation"]?["latitude"], "minLatitude", "maxLatitude") &&
                            Within(r["startLocation"]?["longitude"], "minLongitude", "maxLongitude") &&
                            (Values("countries").Length == 0 || Values("countries").Contains((string)r["countryCodeIso"], StringComparer.OrdinalIgnoreCase)) &&
                            Tagged(user, "routes/tags", r, Values("tags")) &&
                            (creators.Count == 0 || creators.Contains((string)r["createdBy"]?["firebaseUid"])) &&
                            (!Flag("multiLapOnly") || r["supportedOptions"]?["multiLap"]?.GetValue<bool>() == true) &&
                            (Flag("includeNonAR") || r["flags"] is JsonArray flags && flags.Any(f => (string)f == "ar")) &&
                            (query["contentSource"] != "ownedAndOfficial" || r["isOfficialContent"]?.GetValue<bool>() == true || (string)r["createdBy"]?["firebaseUid"] == user) &&
                            (query["contentSource"] != "public" || r["accessibility"]?.GetValue<int>() is null or 0 || (string)r["createdBy"]?["firebaseUid"] == user))
                        .ToList();
                    routes = Sorted(routes, query["sortBy"], query["sortOrder"] == "asc", new Dictionary<string, string>
                    {
                        ["name"] = "name", ["distance"] = "distanceMeters", ["elevation"] = "ascendedMeters", ["eta"] = "estimatedTimeSeconds",
                        ["duration"] = "estimatedTimeSeconds", ["rating"] = "rating", ["onlineRiders"] = "onlineRidersCount", ["latest"] = "createdAt",
                        ["published_at"] = "createdAt"
                    });
                    var routePage = routes.Skip((int)(Number("skip") ?? 0)).Take((int)(Number("take") ?? int.MaxValue)).ToList();
                    if (route.Template == "routes/search/list")
                    {
                        await Send(context, 200, Overlay(user, new JsonArray(routePage.ToArray<JsonNode>()).ToJsonString()));
                        return true;
                    }

                    var result = new JsonObject { ["items"] = new JsonArray(routePage.Select(RouteTile).ToArray()), ["totalCount"] = routes.Count };
                    if ((Number("skip") ?? 0) == 0 && query.Where(q => !NoFilters.Contains(q.Key)).All(q => q.Value == "" || bool.TryParse(q.Value, out var set) && !set))
                    {
                        result["metadata"] = new JsonArray("add-local-collections");
                    }

                    await Send(context, 200, Overlay(user, result.ToJsonString()));
                    return true;
                case "GET workouts/search":
                    var range = query["searchRange"].ToString();
                    var workouts = Served(user, "workouts").Where(w => Named(w) &&
                        Within(w["duration"], "minDurationSeconds", "maxDurationSeconds") && Tagged(user, "workouts/tags", w, Values("tags")) &&
                        (range == "onlyOfficial" ? Official(w) : range == "ownedAndOfficial" ? Official(w) || Own(w) : Official(w) || Own(w) || w["access"]?.GetValue<int>() is null or 0))
                        .ToList();
                    var workoutPage = workouts.Skip((int)(Number("offset") ?? 0)).Take((int)(Number("limit") ?? int.MaxValue));
                    await Send(context, 200, Overlay(user, new JsonObject
                    {
                        ["items"] = new JsonArray(workoutPage.Select(WorkoutTile).ToArray()), ["totalCount"] = workouts.Count,
                        ["resultsHeaderTitle"] = workouts.Count == 1 ? "1 workout" : $"{workouts.Count} workouts"
                    }.ToJsonString()));
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The routes or workouts served by id (folder/<id>), the user's own and this run's writes first, in the order of their ids.
        /// </summary>
        private IEnumerable<JsonObject> Served(string user, string folder)
        {
            var ids = new[] { "bff/" + folder, $"accounts/{user}/{folder}" }.Select(f => Path.Combine(data.Root, f)).Where(Directory.Exists)
                .SelectMany(f => Directory.EnumerateFiles(f, "*.json")).Select(Path.GetFileNameWithoutExtension)
                .Concat(data.WrittenPaths(user, folder + "/")).Distinct()
                .Where(id => Match("GET", folder + "/" + id) is { } r && r.Template.EndsWith("Id}"))
                .OrderBy(id => int.TryParse(id, out var n) ? n : int.MaxValue).ThenBy(id => id, StringComparer.Ordinal);
            foreach (var id in ids)
            {
                if (data.TryGetWritten(user, folder + "/" + id, out var written) && written == null) continue;
                if (JsonNode.Parse(Find(user, folder + "/" + id, folder + "/" + id, null) ?? "null") is JsonObject item) yield return item;
            }
        }

        /// <summary>
        /// Whether an item carries one of the asked tags of each tag group they belong to (a tag of no group is a group of its own).
        /// </summary>
        private bool Tagged(string user, string tagsPath, JsonNode item, string[] asked)
        {
            var groups = JsonNode.Parse(Find(user, tagsPath, tagsPath, null) ?? "[]") as JsonArray ?? new JsonArray();
            string Group(string tag) => groups.FirstOrDefault(g => g?["tags"] is JsonArray tags && tags.Any(t => (string)t?["slug"] == tag))?["slug"]?.ToString() ?? tag;
            var carried = (item["tags"] as JsonArray ?? new JsonArray()).Select(t => (string)t?["slug"]).ToHashSet();
            return asked.GroupBy(Group).All(g => g.Any(carried.Contains));
        }

        private static List<JsonObject> Sorted(List<JsonObject> items, string sortBy, bool ascending, Dictionary<string, string> fields)
        {
            if (sortBy == null || !fields.TryGetValue(sortBy, out var field)) return items;
            IComparable Key(JsonObject item) => item[field] is JsonValue v && v.TryGetValue<double>(out var n) ? n : (IComparable)(item[field]?.ToString() ?? "");
            return (ascending ? items.OrderBy(Key) : items.OrderByDescending(Key)).ToList();
        }

        private static JsonNode RouteTile(JsonObject route)
        {
            var data = new JsonObject
            {
                ["routeId"] = int.TryParse(route["id"]?.ToString(), out var id) ? id : 0, ["name"] = route["name"]?.DeepClone(), ["distanceMeters"] = route["distanceMeters"]?.DeepClone(),
                ["ascendedMeters"] = route["ascendedMeters"]?.DeepClone(),
                ["estimatedTime"] = TimeSpan.FromSeconds((double?)route["estimatedTimeSeconds"] ?? 0).ToString("c", CultureInfo.InvariantCulture),
                ["rating"] = route["rating"]?.DeepClone(), ["flags"] = route["flags"]?.DeepClone(), ["isOfficialContent"] = route["isOfficialContent"]?.DeepClone(),
                ["accessibility"] = route["accessibility"]?.DeepClone(), ["coinsForCompletion"] = route["coinsForCompletion"]?.DeepClone(),
                ["onlineRidersCount"] = route["onlineRidersCount"]?.DeepClone(), ["thumbnail"] = route["thumbnails"]?["small"]?.DeepClone(),
                ["simplifiedGeometryPoints"] = route["simplifiedGeometryPoints"]?.DeepClone()
            };
            // What the route lacks (the tutorial route has no rating) is left out of its tile, which takes its default (0).
            foreach (var missing in data.Where(f => f.Value == null).Select(f => f.Key).ToList()) data.Remove(missing);
            return new JsonObject { ["dataContainerType"] = 14, ["entityType"] = 22, ["data"] = data };
        }

        private static JsonNode WorkoutTile(JsonObject workout) => new JsonObject
        {
            ["address"] = new JsonObject { ["path"] = "WorkoutTile", ["parameters"] = new JsonObject { ["workout-id"] = workout["id"]?.ToString() } },
            ["dataContainerType"] = 14, ["entityType"] = 35,
            ["data"] = new JsonObject
            {
                ["id"] = workout["id"]?.DeepClone(), ["name"] = workout["name"]?.DeepClone(), ["duration"] = workout["duration"]?.DeepClone(),
                ["tss"] = workout["tss"]?.DeepClone(), ["coinsForCompletion"] = workout["coinsForCompletion"]?.DeepClone(),
                ["routeId"] = int.TryParse(workout["recommendedRouteDetail"]?["id"]?.ToString(), out var routeId) ? routeId : 0,
                ["routeAscendedMeters"] = workout["recommendedRouteDetail"]?["ascendedMeters"]?.DeepClone(), ["segments"] = workout["segments"]?.DeepClone(),
                ["simpleRouteGeometry"] = workout["recommendedRouteDetail"]?["simplifiedGeometryPoints"]?.DeepClone(), ["tags"] = workout["tags"]?.DeepClone()
            }
        };
    }
}
