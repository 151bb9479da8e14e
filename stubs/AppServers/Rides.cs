// Part of the server stand-in (see Program.cs): the riders' rides and the answers made from them. A ride is kept in the form
// the app uploads it (route.id, attributes.startDateUtc and elapsedTimeSeconds, timeseries of a value a second; a series
// shorter than the ride holds its last value): the data's data/accounts/<user>/activities/<id>.json and the activities
// uploaded this run to the addresses of GET activities/signed-url. From them: a route's virtual partners (each rider's
// fastest ride of it: the user's own as the personal best, then those of riders found by name, of riders near a power to
// weight, or of the user's friends), a partner's ride with its series and the rider's FTP and weight, the user's FTP
// estimate (95 % of the best 20 minutes of power among the user's records and rides) and, for a user with no statistics of
// their own, the distance, climb and time of the last 7 and 30 days and of all rides.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Sydenor.AppServers
{
    public sealed partial class Bff
    {
        // The activities handed a signed upload address, by id: the user who rides them.
        private readonly ConcurrentDictionary<string, string> activityRiders = new ConcurrentDictionary<string, string>();

        private sealed record Ride(string Id, string User, string RouteId, DateTime Start, double Seconds, JsonObject Series);

        /// <summary>
        /// Answers the request when it is made from the rides; false leaves it to the other rules.
        /// </summary>
        private async Task<bool> AnswerRides(HttpContext context, Route route, string user, Func<string, string> value)
        {
            var query = context.Request.Query;
            switch (route.Method + " " + route.Template)
            {
                case "GET routes/{routeId}/virtual-partners":
                {
                    var friends = Friends(user).Select(f => (string)f["firebaseUid"]).ToHashSet();
                    var best = Rides().Where(r => r.RouteId == value("routeId")).GroupBy(r => r.User).Select(g => g.MinBy(r => r.Seconds)).ToList();
                    JsonObject Partner(Ride ride)
                    {
                        var profile = Profile(ride.User);
                        return new JsonObject
                        {
                            ["activityId"] = ride.Id, ["firebaseUID"] = ride.User, ["isFriend"] = friends.Contains(ride.User),
                            ["profileImageUrl"] = profile?["profileImageUrl"]?.DeepClone(), ["username"] = profile?["username"]?.DeepClone(),
                            ["avgWkg"] = profile?["weight"] is { } weight ? Math.Round(PerSecond(ride, "Power").DefaultIfEmpty().Average() / (double)weight, 2) : 0,
                            ["duration"] = ride.Seconds
                        };
                    }

                    var term = query["searchString"].ToString().Trim();
                    var wkg = double.TryParse(query["weightedPower"], NumberStyles.Float, CultureInfo.InvariantCulture, out var w) ? w : (double?)null;
                    var others = best.Where(r => r.User != user).Select(Partner)
                        .Where(p => term != "" ? ((string)p["username"] ?? "").Contains(term, StringComparison.OrdinalIgnoreCase) : wkg != null || (bool)p["isFriend"])
                        .OrderBy(p => wkg == null ? (double)p["duration"] : Math.Abs((double)p["avgWkg"] - wkg.Value))
                        .Skip(int.TryParse(query["offset"], out var offset) ? offset : 0).Take(int.TryParse(query["limit"], out var limit) ? limit : int.MaxValue);
                    var own = query["includePersonalBest"] == "true" ? best.FirstOrDefault(r => r.User == user) : null;
                    await Send(context, 200, new JsonObject { ["personalBest"] = own == null ? null : Partner(own), ["friends"] = new JsonArray(others.ToArray<JsonNode>()) }.ToJsonString());
                    return true;
                }
                case "GET activities/{activityId}/virtual-partner":
                {
                    var ride = Rides().FirstOrDefault(r => r.Id == value("activityId"));
                    var profile = ride == null ? null : Profile(ride.User);
                    await Send(context, ride == null ? 404 : 200, ride == null ? "{\"code\":\"NOT_FOUND\",\"message\":\"No such activity\"}" : new JsonObject
                    {
                        ["ftp"] = profile?["ftp"]?.DeepClone(), ["weight"] = profile?["weight"]?.DeepClone(), ["timeseries"] = ride.Series?.DeepClone()
                    }.ToJsonString());
                    return true;
                }
                case "GET user/ftp/estimate":
                {
                    var records = (Json(user, "personal-records") as JsonArray ?? new JsonArray()).Where(r => (string)r?["type"] == "PeakPower20Min").Select(r => (double)r["value"]);
                    var rides = Rides().Where(r => r.User == user).Select(r => PerSecond(r, "Power")).Where(p => p.Count >= 1200)
                        .Select(p => Enumerable.Range(0, p.Count - 1199).Max(i => p.Skip(i).Take(1200).Average()));
                    await Send(context, 200, ((int)Math.Round(0.95 * records.Concat(rides).DefaultIfEmpty(0).Max())).ToString(CultureInfo.InvariantCulture));
                    return true;
                }
                case "GET user/statistics" when Find(user, "user/statistics", route.Template, null) == null:
                {
                    JsonArray Totals(int days)
                    {
                        var rides = Rides().Where(r => r.User == user && (days == 0 || r.Start >= DateTime.UtcNow.AddDays(-days))).ToList();
                        var distance = rides.Sum(r => PerSecond(r, "Distance").DefaultIfEmpty(PerSecond(r, "Speed").Sum()).Max());
                        var climb = rides.Sum(r => (double?)Json(user, "routes/" + r.RouteId)?["ascendedMeters"] ?? 0);
                        JsonNode Total(string title, int type, double total) => new JsonObject { ["title"] = title, ["type"] = type, ["value"] = Math.Round(total) };
                        return new JsonArray(Total("Distance", 0, distance), Total("Elevation", 1, climb), Total("Time", 2, rides.Sum(r => r.Seconds)));
                    }

                    await Send(context, 200, new JsonObject { ["last7Days"] = Totals(7), ["last30Days"] = Totals(30), ["lifetime"] = Totals(0) }.ToJsonString());
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every rider's rides: those of the data, then those uploaded this run (an upload that is no activity is left out).
        /// </summary>
        private IEnumerable<Ride> Rides()
        {
            var stored = data.Accounts().SelectMany(a => Path.Combine(data.Root, "accounts", a.FirebaseUid, "activities") is var folder && Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder, "*.json").Select(f => (Path.GetFileNameWithoutExtension(f), a.FirebaseUid, File.ReadAllText(f)))
                : Enumerable.Empty<(string, string, string)>());
            var uploaded = activityRiders.Where(a => uploads.ContainsKey(a.Key)).Select(a => (a.Key, a.Value, Encoding.UTF8.GetString(uploads[a.Key])));
            foreach (var (id, user, text) in stored.Concat(uploaded))
            {
                JsonObject activity;
                try
                {
                    activity = JsonNode.Parse(text) as JsonObject;
                }
                catch (JsonException)
                {
                    continue;
                }

                if (activity?["route"]?["id"] is not { } routeId) continue;
                var attributes = activity["attributes"];
                yield return new Ride(id, user, routeId.ToString(), DateTime.TryParse((string)attributes?["startDateUtc"], CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal, out var start) ? start : DateTime.MinValue, (double?)attributes?["elapsedTimeSeconds"] ?? 0, activity["timeseries"] as JsonObject);
            }
        }

        /// <summary>
        /// A series of the ride a value a second, as long as the ride (held at its last value); empty when the ride has none.
        /// </summary>
        private static List<double> PerSecond(Ride ride, string name)
        {
            var values = (ride.Series?[name] as JsonArray ?? new JsonArray()).Select(v => v is JsonValue n && n.TryGetValue<double>(out var d) && double.IsFinite(d) ? d : 0).ToList();
            while (values.Count > 0 && values.Count < ride.Seconds) values.Add(values[^1]);
            return values;
        }
    }
}
