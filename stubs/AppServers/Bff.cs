// Part of the server stand-in (see Program.cs): the backend-for-frontend. Every request the app sends (the client library's,
// stubs/ArApp.Bff/PATHS.md, and the app's own gateway operations) is answered from JSON files:
//   data/accounts/<user>/<path>.json   the signed-in user's own answer, else
//   data/bff/<path>.json               the shared one,
// where <path> is first the request path with its query values as folders, the longest run of them first
// (content/path=DashboardScreen/active-tab=HomeTab), then the plain path, then the route's template
// (multiplayer/routes/{routeId}/endpoint answers every route). With no file the route's empty answer of the right shape
// is given. PUT and PATCH merge their JSON body into the path's answer (a null removes a field), DELETE
// removes it; POST answers from the files and changes nothing, but for registrations, claims and turned-down invitations
// (they change what the user's later answers show (Change) and push a reload of the content pages they touch), a
// confirmed consent to the terms of use (those terms become the user's latest) and the social rules of Social.cs; the
// route and workout searches are made by Search.cs, the answers made from the riders' rides by Rides.cs. A collection's
// page lists its tiles in the sort asked for (sort-settings-sort-key and -order). A rider's zones are the shared bands
// (data/bff/user/zones.json) at the profile's FTP and heart rate. Pages carry the user's FTP, weight and units from the
// profile and the user's global challenge stage meters; an event's registered count and the user's registration are those
// of its start list. The subscription is unpaid and the device limit refuses: billing and licence, answered here and by no
// file. The workout favourites' PUT changes and pushes as a route's favourite does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace Sydenor.AppServers
{
    public sealed partial class Bff
    {
        // "METHOD template empty-answer"; "-" answers no content. Anonymous requests are taken on the paths of AnonymousPaths only.
        private static readonly string[] Routes =
        {
            // The client library's requests (stubs/ArApp.Bff/PATHS.md).
            "GET activities/signed-url {}", "GET activities/{activitySessionId}/media/signed-url -", "GET activities/{activitySessionId}/media []",
            "GET activities/{activityId}/virtual-partner {}", "POST activities/{activityId}/media -",
            "GET career/visited-countries []",
            "GET challenges []", "GET challenges/{challengeId} {}", "POST challenges/{challengeId}/registration -", "DELETE challenges/{challengeId}/registration -",
            "GET content {}", "GET content/load-more []", "GET content/new/avatar-parts {\"items\":[]}", "GET content/new/challenges {\"items\":[]}",
            "GET content/new/events {\"items\":[]}", "GET content/new/routes {\"items\":[]}", "GET content/new/training-plans {\"items\":[]}",
            "GET content/new/workouts {\"items\":[]}",
            "GET events []", "GET events/{eventId} {}", "GET events/{eventId}/start-list []", "POST events/{eventId}/registration {}",
            "DELETE events/{eventId}/registration {}", "GET events/invitations []", "GET events/invitations/{invitationId} {}",
            "GET events/invitations/count 0", "POST events/invitations/{invitationId}/reject true",
            "POST feature-flags {}", "POST feature-flags/{flag}",
            "GET featured/home []", "GET featured/workouts []",
            "POST friends/requests -", "POST friends/requests/{requestId}/accept {}", "POST friends/requests/{requestId}/reject -",
            "GET friends/{friendUid} {}", "GET friends/count {}", "GET friends []",
            "GET global-challenge {}", "POST global-challenge/registration -", "POST global-challenge/rewards/claim -", "GET global-challenge/leaderboard {}",
            "GET long-term-challenge {}",
            "GET misc/settings-hints []", "GET misc/whats-new []",
            "GET multiplayer/events/{eventId}/endpoint {}", "GET multiplayer/routes/{routeId}/endpoint {}",
            "GET notifications []", "POST notifications/seen -", "POST notifications/{notificationId}/impression -",
            "GET personal-records []",
            "GET quests []", "POST quests/{questId}/claim -",
            "GET ratebox {}", "POST ratebox/rating {}",
            "GET recommendations/ride-next {}", "POST recommendations/interactions/detail-view -", "POST recommendations/interactions/view-port -",
            "GET routes []", "GET routes/{routeId} {}", "GET routes/tags []", "GET routes/countries []", "POST routes/{routeId}/rating -",
            "GET routes/search {}", "GET routes/search/list []", "GET routes/collections []", "GET routes/collections/global []",
            "GET routes/collections/{slug} {}", "POST routes/collections/{slug}/routes -", "DELETE routes/collections/{slug}/routes/{routeId} -",
            "GET routes/{routeId}/segments []", "GET routes/{routeId}/virtual-partners {}", "GET routes/segments/{segmentId}/expected-result {}",
            "GET routes/segments/trophies []", "GET routes/{routeId}/pace-partners {}",
            "GET spotlight {}", "GET spotlight/swimlane {}", "GET spotlight/challenges []", "GET spotlight/routes []", "GET spotlight/events []",
            "GET spotlight/workouts []", "GET spotlight/training-plans []", "GET spotlight/rewards []",
            "GET training-calendar/today {}",
            "GET training-plans []", "GET training-plans/tags []", "GET training-plans/{trainingPlanId} {}",
            "POST training-plans/{trainingPlanId}/registration {}", "DELETE training-plans/{trainingPlanId}/registration {}",
            "GET trial-challenge/tasks {}", "POST trial-challenge/tasks/{taskId}/completed -",
            "GET tutorial-ride {}",
            "GET user/data-store {}", "PUT user/data-store -", "GET user/statistics {}", "PUT user/status -",
            "GET weekly-goals {}", "POST weekly-goals/{weeklyGoalId}/claim -",
            "GET workouts/tags []", "GET workouts []", "GET workouts/{workoutId} {}", "POST workouts/import {}", "PUT workouts/{workoutId} -",
            "DELETE workouts/{workoutId} -", "PUT workouts/collections/{collectionSlug} -", "PUT workouts/{workoutId}/route -",
            "POST workouts/external-sync/{providerId} -", "POST workouts/workout-of-the-day/sync -", "GET workouts/search {}",
            "GET wallet/balance {}", "POST wallet/charges {}",
            "GET subscription", "GET subscription/devices/{deviceId}",
            "GET subscription/reverse-trial {}", "POST subscription/reverse-trial/distance {}", "GET subscription/daily-pass {}",
            "GET terms-of-service/latest-consent-overview {}", "PUT terms-of-service/consents/confirm -",
            // The app's own gateway operations.
            "GET localization-resources []", "GET app-versions {}", "POST user/email/check-state",
            "GET user/profile {}", "PATCH user/profile {}", "GET users/{firebaseUid}", "GET users", "GET user/zones []",
            "GET user/ftp/estimate 0", "POST user/ftp/reset -", "POST activities -",
            "GET avatars/presets {}", "GET avatars/presets/available {}", "GET avatars/genders {}", "PUT avatars {}", "GET avatars/{firebaseUid} {}",
            "GET avatars/parts {}", "GET avatars/parts/categories {}", "GET avatars/parts/categories/{categoryId} {}", "GET avatars/parts/category-types {}",
            "GET providers/strava/live-segments/routes/{routeId} {}",
            "GET recommendation/next-routes {}", "GET recommendation/next-workouts {}", "GET recommendation/routes-to-item {}",
            "GET recommendation/routes-to-user {}", "GET recommendation/workouts-to-user {}",
            "GET career/levels []", "GET career/user-overview {}", "GET career/user-status {}", "GET career/achievements []",
            "GET routes/trending []", "GET routes/riders/count {}",
            // The signed upload addresses this program hands out.
            "PUT uploads/{id} -", "GET uploads/{id}"
        };

        private static readonly HashSet<string> AnonymousPaths = new HashSet<string> { "localization-resources", "app-versions", "user/email/check-state", "uploads/{id}" };

        private readonly DataFolder data;
        private readonly Tokens tokens;
        private readonly string baseUrl;
        private readonly ConcurrentDictionary<string, byte[]> uploads = new ConcurrentDictionary<string, byte[]>();
        private int importedWorkouts = 9000;
        private readonly ConcurrentDictionary<string, List<(string Id, JsonObject Fields, int Count)>> changes =
            new ConcurrentDictionary<string, List<(string Id, JsonObject Fields, int Count)>>();

        /// <summary>
        /// The server-events hub (set once it is built), for the pushes that follow a change.
        /// </summary>
        public IHubContext<AppHub> Hub { get; set; }

        public Bff(DataFolder data, Tokens tokens, Uri baseUrl)
        {
            this.data = data;
            this.tokens = tokens;
            this.baseUrl = baseUrl.ToString().TrimEnd('/');
            // A registration the data already holds (a user's own global challenge, joined) shows in the shared answers too.
            foreach (var account in data.Accounts())
            {
                if (JsonNode.Parse(data.Text($"accounts/{account.FirebaseUid}/global-challenge.json") ?? "{}") is { } own && own["userData"]?["joined"]?.GetValue<bool>() == true)
                    Change(account.FirebaseUid, own["id"]!.ToString(), new JsonObject { ["joined"] = true, ["isJoined"] = true, ["hasUserJoined"] = true }, 0);
                // A friendship the data holds in one rider's list is in the other rider's too.
                foreach (var friend in Friends(account.FirebaseUid).Select(f => (string)f["firebaseUid"]).Where(f => Profile(f) != null).ToList()) AddFriend(friend, account.FirebaseUid);
            }
        }

        public async Task Answer(HttpContext context)
        {
            var request = context.Request;
            var path = request.Path.Value?.Trim('/') ?? "";
            var user = tokens.UserOf(context, out var refused);
            var route = Match(request.Method == "HEAD" ? "GET" : request.Method, path);
            if (refused || route != null && user == null && !AnonymousPaths.Contains(route.Template))
            {
                await Send(context, StatusCodes.Status401Unauthorized, "{\"code\":\"UNAUTHORIZED\",\"message\":\"No access token of this server\"}");
                return;
            }

            if (route == null)
            {
                await Send(context, StatusCodes.Status404NotFound, $"{{\"code\":\"NOT_FOUND\",\"message\":\"No route {request.Method} {path}\"}}");
                return;
            }

            var segments = path.Split('/');
            string Value(string name) => segments[Array.IndexOf(route.Segments, "{" + name + "}")];
            if (await AnswerSocial(context, route, user, Value) || await AnswerSearch(context, route, user) || await AnswerRides(context, route, user, Value))
            {
                return;
            }

            switch (route.Method + " " + route.Template)
            {
                case "GET subscription":
                    // Billing: no payment is made here, so the user is unpaid.
                    await Send(context, 200, "{\"validUntil\":null,\"hasAvailableSubscription\":false,\"isPaused\":false,\"isInTrial\":false,\"isYearlySubscription\":false}");
                    return;
                case "GET subscription/devices/{deviceId}":
                    // Licence: the device limit always refuses.
                    await Send(context, 200, "{\"isAllowed\":false}");
                    return;
                case "POST user/email/check-state":
                    using (var body = await JsonDocument.ParseAsync(request.Body))
                    {
                        var email = body.RootElement.GetProperty("email").GetString();
                        var exists = data.Accounts().Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
                        await Send(context, 200, exists ? "{\"exists\":true}" : "{\"exists\":false}");
                    }

                    return;
                case "GET users/{firebaseUid}":
                    var profile = Find(Value("firebaseUid"), "user/profile", "user/profile", null);
                    await Send(context, profile == null ? 404 : 200, profile ?? "{\"code\":\"NOT_FOUND\",\"message\":\"No such user\"}");
                    return;
                case "GET users":
                    var name = request.Query["username"].ToString();
                    var found = data.Accounts().Select(a => Find(a.FirebaseUid, "user/profile", "user/profile", null)).Where(p => p != null)
                        .Select(p => JsonNode.Parse(p)).Where(p => (p?["username"]?.ToString() ?? "").Contains(name, StringComparison.OrdinalIgnoreCase));
                    await Send(context, 200, new JsonArray(found.ToArray()).ToJsonString());
                    return;
                case "GET routes":
                    // The routes asked for by id, each from its own answer (routes/<id>); unknown ids are left out.
                    var routes = request.Query["ids"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(i => Find(user, "routes/" + i.Trim(), "routes/{routeId}", null)).Where(r => r != null);
                    await Send(context, 200, "[" + string.Join(",", routes) + "]");
                    return;
                case "POST feature-flags/{flag}":
                    // One flag: its value among all flags, else the default value the app sends.
                    using (var body = await JsonDocument.ParseAsync(request.Body))
                    {
                        var flags = JsonNode.Parse(Find(user, "feature-flags", "feature-flags", null) ?? "{}")?.AsObject();
                        var value = flags != null && flags.TryGetPropertyValue(Value("flag"), out var v) ? v?.ToJsonString() : null;
                        await Send(context, 200, value ?? (body.RootElement.TryGetProperty("defaultValue", out var d) ? d.GetRawText() : "null"));
                    }

                    return;
                case "GET user/zones":
                    // The bands (percentages) in the rider's own watts, of the profile's FTP, and beats, of the threshold heart rate
                    // (nine tenths of the profile's maximum), so a changed profile changes them.
                    var riderProfile = Profile(user);
                    var zones = JsonNode.Parse(Find(user, path, route.Template, null) ?? route.Empty)!.AsArray();
                    foreach (var zone in zones)
                    {
                        var threshold = (string)zone!["type"] == "Power" ? (double?)riderProfile?["ftp"] ?? 0 : Math.Round(0.9 * ((double?)riderProfile?["maxHeartRate"] ?? 0));
                        foreach (var band in zone["items"]!.AsArray())
                        {
                            band!["absMin"] = Math.Round((double)band["percentMin"] * threshold / 100);
                            band["absMax"] = Math.Round((double)band["percentMax"] * threshold / 100);
                        }
                    }

                    await Send(context, 200, zones.ToJsonString());
                    return;
                case "POST workouts/import":
                    // The file is read as the BFF reads it; a workout it holds becomes the user's own, with its detail page.
                    var upload = (await request.ReadFormAsync()).Files.FirstOrDefault();
                    using (var reader = new StreamReader(upload?.OpenReadStream() ?? Stream.Null))
                    {
                        var workout = upload == null ? null : WorkoutFiles.Read(upload.FileName, await reader.ReadToEndAsync());
                        if (workout == null)
                        {
                            await Send(context, 400, "{\"code\":\"INVALID_WORKOUT_FILE\",\"message\":\"The file holds no workout\"}");
                            return;
                        }

                        await Send(context, 200, Imported(user, workout.Value.name, workout.Value.description, workout.Value.intervals));
                    }

                    return;
                case "PUT terms-of-service/consents/confirm":
                    // The consent given makes the confirmed terms the user's latest in later overviews.
                    using (var body = await JsonDocument.ParseAsync(request.Body))
                        data.Write(user, "terms-of-service/latest-consent-overview",
                            $"{{\"status\":\"latest\",\"latestEffectiveTermId\":{body.RootElement.GetProperty("termId").GetInt32()}}}");
                    context.Response.StatusCode = StatusCodes.Status204NoContent;
                    return;
                case "GET activities/signed-url":
                    var id = Guid.NewGuid().ToString("N");
                    activityRiders[id] = user;
                    await Send(context, 200, $"{{\"uploadUrl\":\"{baseUrl}/uploads/{id}\",\"activityId\":\"{id}\",\"ipAddress\":\"127.0.0.1\"}}");
                    return;
                case "GET activities/{activitySessionId}/media/signed-url":
                    // The name carries the session, the media type the app reads back from it, and the extension it encodes to.
                    context.Response.ContentType = "text/plain";
                    await context.Response.WriteAsync($"{baseUrl}/uploads/{Value("activitySessionId")}_{request.Query["snapshotType"]}_{Guid.NewGuid():N}.jpg");
                    return;
                case "GET activities/{activitySessionId}/media":
                    // The session's media: the uploads stored under its signed names.
                    await Send(context, 200, JsonSerializer.Serialize(uploads.Keys.Where(k => k.StartsWith(Value("activitySessionId") + "_")).Select(k => $"{baseUrl}/uploads/{k}")));
                    return;
                case "PUT uploads/{id}":
                    using (var copy = new MemoryStream())
                    {
                        await request.Body.CopyToAsync(copy);
                        uploads[Value("id")] = copy.ToArray();
                    }

                    return;
                case "GET uploads/{id}":
                    if (uploads.TryGetValue(Value("id"), out var bytes)) await context.Response.Body.WriteAsync(bytes);
                    else context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                case "POST events/{eventId}/registration":
                case "DELETE events/{eventId}/registration":
                    // A secured event takes the passphrase of data/bff/events/<id>/passphrase.json; a wrong one answers the
                    // code the app reads as a wrong password. Registering takes up the user's invitations to the event.
                    var eventId = Value("eventId");
                    var joins = request.Method == "POST";
                    using (var body = joins ? await JsonDocument.ParseAsync(request.Body) : null)
                    {
                        var detail = JsonNode.Parse(Overlay(user, Find(user, "events/" + eventId, "events/{eventId}", null) ?? "{}"));
                        var given = body != null && body.RootElement.TryGetProperty("passphrase", out var p) ? p.GetString() : null;
                        if (joins && detail?["isPasswordSecured"]?.GetValue<bool>() == true &&
                            given != JsonNode.Parse(data.Text($"bff/events/{eventId}/passphrase.json") ?? "null")?.GetValue<string>())
                        {
                            await Send(context, StatusCodes.Status400BadRequest, "{\"code\":\"401\",\"message\":\"Wrong passphrase\"}");
                            return;
                        }
                    }

                    var invitations = JsonNode.Parse(Overlay(user, Find(user, "events/invitations", "events/invitations", null) ?? "[]"))?.AsArray()
                        .Where(i => joins && i?["event"]?["id"]?.ToString() == eventId).Select(i => i?["id"]?.ToString()).ToList();
                    invitations?.ForEach(i => Change(user, i, null, 0));
                    var startList = JsonNode.Parse(Find(user, $"events/{eventId}/start-list", "events/{eventId}/start-list", null) ?? "[]")!.AsArray();
                    foreach (var rider in startList.Where(r => r?["firebaseUid"]?.ToString() == user).ToList()) startList.Remove(rider);
                    if (joins) startList.Add(JsonNode.Parse(Find(user, "user/profile", "user/profile", null) ?? "{}"));
                    data.Write(user, $"events/{eventId}/start-list", startList.ToJsonString());
                    await Push(user, invitations?.Append(eventId).ToArray());
                    await Send(context, 200, Overlay(user, Find(user, "events/" + eventId, "events/{eventId}", null) ?? "{}"));
                    return;
                case "POST events/invitations/{invitationId}/reject":
                    // A turned-down invitation leaves the user's lists.
                    Change(user, Value("invitationId"), null, 0);
                    await Push(user, Value("invitationId"));
                    await Send(context, 200, route.Empty);
                    return;
                case "GET events/invitations/count":
                    await Send(context, 200, JsonNode.Parse(Overlay(user, Find(user, "events/invitations", "events/invitations", null) ?? "[]"))!.AsArray().Count.ToString());
                    return;
                case "POST challenges/{challengeId}/registration":
                case "DELETE challenges/{challengeId}/registration":
                    // Challenges of every kind (the long-term one too) and their registered counts.
                    var signs = request.Method == "POST";
                    Change(user, Value("challengeId"), new JsonObject { ["isSigned"] = signs, ["userStatus"] = signs ? 1 : 0, ["hasJoined"] = signs }, signs ? 1 : -1);
                    await Push(user, Value("challengeId"));
                    context.Response.StatusCode = StatusCodes.Status204NoContent;
                    return;
                case "POST global-challenge/registration":
                case "POST global-challenge/rewards/claim":
                    var globalChallenge = JsonNode.Parse(Find(user, "global-challenge", "global-challenge", null) ?? "{}")?["id"]?.ToString() ?? "";
                    Change(user, globalChallenge, route.Template.EndsWith("claim")
                        ? new JsonObject { ["rewardClaimed"] = true, ["userRewardClaimed"] = true }
                        : new JsonObject { ["joined"] = true, ["isJoined"] = true, ["hasUserJoined"] = true }, route.Template.EndsWith("claim") ? 0 : 1);
                    await Push(user, globalChallenge);
                    context.Response.StatusCode = StatusCodes.Status204NoContent;
                    return;
                case "POST routes/collections/{slug}/routes":
                case "DELETE routes/collections/{slug}/routes/{routeId}":
                    // The app's only remote route collection is the user's favourites (the local ones start with local_):
                    // the route is marked in the user's later answers and the pages that show it reload.
                    var favourite = request.Method == "POST";
                    using (var body = favourite ? await JsonDocument.ParseAsync(request.Body) : null)
                    {
                        var routeId = body?.RootElement.GetProperty("routeId").ToString() ?? Value("routeId");
                        if (!Value("slug").StartsWith("local_"))
                        {
                            Change(user, routeId, new JsonObject { ["isFavourite"] = favourite }, 0);
                            await Push(user, routeId);
                        }
                        else
                        {
                            // A local collection (the downloads) is the app's own list: its page reloads.
                            await Push(user, Value("slug"));
                        }
                    }

                    context.Response.StatusCode = StatusCodes.Status204NoContent;
                    return;
                case "PUT workouts/collections/{collectionSlug}":
                    // The app's only workout collection is the user's favourites: the workouts added (addWorkoutIds) and removed
                    // (removeWorkoutIds, the other list null) are marked so in the user's later answers and the pages that show them reload.
                    using (var body = await JsonDocument.ParseAsync(request.Body))
                    {
                        foreach (var (ids, added) in new[] { ("addWorkoutIds", true), ("removeWorkoutIds", false) })
                        {
                            var workoutIds = body.RootElement.TryGetProperty(ids, out var list) && list.ValueKind == JsonValueKind.Array ? list.EnumerateArray().Select(i => i.ToString()) : Enumerable.Empty<string>();
                            foreach (var workoutId in workoutIds)
                            {
                                Change(user, workoutId, new JsonObject { ["isFavourite"] = added }, 0);
                                await Push(user, workoutId);
                            }
                        }
                    }

                    context.Response.StatusCode = StatusCodes.Status204NoContent;
                    return;
                case "POST weekly-goals/{weeklyGoalId}/claim":
                case "POST quests/{questId}/claim":
                    // A claimed goal is no longer claimable and carries the time of its claim.
                    var claimed = Value(route.Segments[1].Trim('{', '}'));
                    Change(user, claimed, new JsonObject { ["isClaimable"] = false, ["completedAt"] = DateTime.UtcNow, ["unlockedAt"] = DateTime.UtcNow }, 0);
                    // A claimed weekly goal counts among the week's completed goals (the header of the goals).
                    var week = route.Segments[0] == "weekly-goals"
                        ? JsonNode.Parse(Find(user, "weekly-goals", "weekly-goals", null) ?? "{}")?["fullCompletionReward"]?["id"]?.ToString() : null;
                    if (week != null) Change(user, week, new JsonObject(), 1);
                    await Push(user, claimed);
                    context.Response.StatusCode = StatusCodes.Status204NoContent;
                    return;
                case "POST training-plans/{trainingPlanId}/registration":
                case "DELETE training-plans/{trainingPlanId}/registration":
                    // A joined plan is the user's active one (state 1) in later answers, a left one not joined (0); answered below.
                    Change(user, Value("trainingPlanId"), new JsonObject { ["state"] = request.Method == "POST" ? 1 : 0 }, 0);
                    await Push(user, Value("trainingPlanId"));
                    break;
            }

            var answer = Find(user, path, route.Template, request.Query) ?? route.Empty;
            if (route.Template == "content" && request.Method == "GET" && JsonNode.Parse(answer) is JsonObject { } page && page["address"] is JsonObject address)
            {
                // A content answer carries the address that was asked for, with its values (a collection's sort settings).
                address["parameters"] = new JsonObject(request.Query.Where(q => q.Key is not ("path" or "forceLoad"))
                    .Select(q => KeyValuePair.Create(q.Key, (JsonNode)JsonValue.Create(q.Value.ToString()))));
                // A collection's tiles come in the sort asked for (a local collection's the app sorts itself).
                if (page["containers"] is JsonArray tiles && request.Query["sort-settings-sort-key"].ToString() is { Length: > 0 } sortKey)
                {
                    var sorted = Sorted(tiles.Select(t => (JsonObject)t["data"]).ToList(), sortKey, request.Query["sort-settings-sort-order"] == "asc", new Dictionary<string, string>
                    {
                        ["name"] = "name", ["distance"] = "distanceMeters", ["elevation"] = "ascendedMeters", ["eta"] = "estimatedTime", ["rating"] = "rating", ["duration"] = "duration"
                    }).Select(t => t.Parent).ToList();
                    tiles.Clear();
                    sorted.ForEach(tiles.Add);
                }

                answer = page.ToJsonString();
            }

            if (request.Method == "PUT" || request.Method == "PATCH")
            {
                var merged = Merge(JsonNode.Parse(answer == "-" ? "{}" : answer), await JsonNode.ParseAsync(request.Body));
                data.Write(user ?? "", path, merged?.ToJsonString() ?? "null");
                answer = route.Empty == "-" ? "-" : merged?.ToJsonString() ?? "null";
                // A renamed imported workout's page shows its new name.
                if (route.Template == "workouts/{workoutId}" && data.TryGetWritten(user, $"content/path=WorkoutDetailScreen/workout-id={Value("workoutId")}", out _))
                    WorkoutPage(user, merged);
                // A changed profile changes the rider's values the pages show (Personal): the pages that carry them reload.
                if (route.Template == "user/profile") await Push(user, "userFtp", "ftp", "userWeight", "unitSystem");
            }
            else if (request.Method == "DELETE")
            {
                data.Write(user ?? "", path, null);
                answer = route.Empty;
            }

            if (answer == "-")
            {
                context.Response.StatusCode = StatusCodes.Status204NoContent;
                return;
            }

            await Send(context, 200, Overlay(user, Personal(user, answer, route.Template == "content")));
        }

        /// <summary>
        /// The rider's own values in an answer: the FTP and weight a workout's pages show (on a content page its "ftp" too) and
        /// the units a page's distances are given in (a number: 0 metric, 1 English) are those of the user's profile; the meters
        /// the user rode in the global challenge's active stage are those of the user's challenge data.
        /// </summary>
        private string Personal(string user, string answer, bool page)
        {
            var keys = new[] { "\"userFtp\"", "\"userWeight\"", "\"unitSystem\"", "\"currentStageUserContributedMeters\"" }.Concat(page ? new[] { "\"ftp\"" } : Array.Empty<string>());
            if (user == null || !keys.Any(answer.Contains)) return answer;
            var profile = JsonNode.Parse(Find(user, "user/profile", "user/profile", null) ?? "{}");
            var challenge = JsonNode.Parse(Find(user, "global-challenge", "global-challenge", null) ?? "{}");
            var stage = (challenge?["stages"] as JsonArray)?.FirstOrDefault(s => (int?)s?["state"] == 0)?["id"]?.ToString();
            var ridden = (challenge?["userData"]?["stages"] as JsonArray)?.FirstOrDefault(s => s?["id"]?.ToString() == stage)?["meters"];
            var root = JsonNode.Parse(answer);
            foreach (var values in Objects(root))
            {
                if (values.ContainsKey("userFtp") && profile?["ftp"] is { } ftp) values["userFtp"] = ftp.DeepClone();
                if (page && values.ContainsKey("ftp") && profile?["ftp"] is { } pageFtp) values["ftp"] = pageFtp.DeepClone();
                if (values.ContainsKey("currentStageUserContributedMeters")) values["currentStageUserContributedMeters"] = ridden?.DeepClone() ?? 0;
                if (values.ContainsKey("userWeight") && profile?["weight"] is { } weight) values["userWeight"] = weight.DeepClone();
                if (values["unitSystem"] is JsonValue units && units.GetValueKind() == JsonValueKind.Number && profile?["unitSystem"] is { } system)
                    values["unitSystem"] = system.ToString() == "English" ? 1 : 0;
            }

            return root?.ToJsonString() ?? "null";
        }

        /// <summary>
        /// Records what a user changed: the objects of the user's later answers that carry the id (in a field "id" or
        /// "...Id") get the fields set that they hold, in themselves and in the objects below them, and their counts of
        /// registered riders moved; with no fields, the list entries that carry the id (or whose data does) are gone.
        /// </summary>
        private void Change(string user, string id, JsonObject fields, int count)
        {
            var list = changes.GetOrAdd(user, _ => new List<(string, JsonObject, int)>());
            lock (list) list.Add((id, fields, count));
        }

        private string Overlay(string user, string answer)
        {
            var entries = answer.Contains("\"participantsCount\"") || answer.Contains("\"isUserRegistered\"");
            if (user == null || answer == "-" || !changes.TryGetValue(user, out var list) && !entries) return answer;
            var root = JsonNode.Parse(answer);
            if (list != null) lock (list) list.ForEach(change => Apply(root, change, false));
            if (entries) Objects(root).ForEach(values => Entered(user, values));
            return root?.ToJsonString() ?? "null";
        }

        /// <summary>
        /// An event's registered riders and whether the user is one of them are those of its start list (with this run's registrations).
        /// </summary>
        private void Entered(string user, JsonObject values)
        {
            if (!values.ContainsKey("participantsCount") && !values.ContainsKey("isUserRegistered") ||
                (values["eventId"] ?? values["id"])?.ToString() is not { } id || Find(user, $"events/{id}/start-list", "events/{eventId}/start-list", null) is not { } riders) return;
            var list = JsonNode.Parse(riders)!.AsArray();
            if (values.ContainsKey("participantsCount")) values["participantsCount"] = list.Count;
            if (values.ContainsKey("isUserRegistered")) values["isUserRegistered"] = list.Any(r => r?["firebaseUid"]?.ToString() == user);
        }

        /// <summary>
        /// Every object of an answer, those below an object before it.
        /// </summary>
        private static List<JsonObject> Objects(JsonNode node)
        {
            var found = new List<JsonObject>();
            foreach (var child in node is JsonArray items ? items.ToList() : node is JsonObject fields ? fields.Select(f => f.Value).ToList() : new List<JsonNode>())
                if (child != null) found.AddRange(Objects(child));
            if (node is JsonObject values) found.Add(values);
            return found;
        }

        private static void Apply(JsonNode node, (string Id, JsonObject Fields, int Count) change, bool inside)
        {
            if (node is JsonArray items)
            {
                foreach (var item in items.ToList())
                {
                    if (change.Fields == null && (Ids(item).Contains(change.Id) || item is JsonObject entry && Ids(entry["data"]).Contains(change.Id))) items.Remove(item);
                    else Apply(item, change, inside);
                }
            }
            else if (node is JsonObject fields)
            {
                inside |= Ids(fields).Contains(change.Id);
                foreach (var (key, value) in fields.ToList())
                {
                    // A favourite is the mark of the object whose own id it is (not of a workout that rides the route, nor of its route).
                    if (inside && change.Fields?.ContainsKey(key) == true && (key != "isFavourite" || fields["id"]?.ToString() == change.Id))
                        fields[key] = change.Fields[key]?.DeepClone();
                    else if (inside && CountFields.Contains(key)) fields[key] = value!.GetValue<int>() + change.Count;
                    else Apply(value, change, inside);
                }
            }
        }

        private static readonly string[] CountFields = { "participantsCount", "registeredCount", "registeredUsersCount", "completedGoalsCount" };

        private static IEnumerable<string> Ids(JsonNode node) => node is JsonObject fields
            ? fields.Where(f => (f.Key == "id" || f.Key.EndsWith("Id")) && f.Value is JsonValue v && v.GetValueKind() is JsonValueKind.String or JsonValueKind.Number).Select(f => f.Value!.ToString())
            : Enumerable.Empty<string>();

        /// <summary>
        /// The server's push after a change: the user's app is told to reload the content pages that carry the ids.
        /// </summary>
        private async Task Push(string user, params string[] ids)
        {
            var addresses = data.Texts("bff/content").Concat(data.Texts($"accounts/{user}/content"))
                .Where(t => ids.Any(id => t.Contains($"\"{id}\""))).Select(t => JsonNode.Parse(t)?["address"]?.DeepClone()).ToArray();
            if (Hub == null || addresses.Length == 0) return;
            var message = new JsonObject { ["addresses"] = new JsonArray(addresses), ["firebaseUid"] = user };
            await Hub.Clients.User(user).SendCoreAsync("ContentUpdated", new object[] { message });
            Program.Print($"events-hub -> ContentUpdated {message.ToJsonString()} to user {user}");
        }

        /// <summary>
        /// An imported workout: kept as the user's (its detail, and the detail page's header, graph and buttons) for the run. It
        /// rides the official route whose riding time is nearest its own.
        /// </summary>
        private string Imported(string user, string name, string description, List<JsonObject> intervals)
        {
            var id = Interlocked.Increment(ref importedWorkouts);
            var duration = intervals.Sum(i => (double)i["duration"]);
            JsonArray Intervals() => new JsonArray(intervals.Select(i => i.DeepClone()).ToArray());
            var route = Served(user, "routes").Where(r => r["isOfficialContent"]?.GetValue<bool>() == true)
                .MinBy(r => Math.Abs(((double?)r["estimatedTimeSeconds"] ?? 0) - duration));
            var detail = new JsonObject
            {
                ["id"] = id, ["workoutId"] = id, ["name"] = name, ["description"] = description, ["workoutType"] = 0, ["duration"] = duration,
                ["durationType"] = 4, ["routeCanBeChanged"] = true, ["intervals"] = Intervals(), ["segments"] = Intervals(), ["recommendedRouteDetail"] = route?.DeepClone()
            };
            data.Write(user, $"workouts/{id}", detail.ToJsonString());
            WorkoutPage(user, detail);
            return detail.ToJsonString();
        }

        /// <summary>
        /// The detail page of a workout the user imported, made from its detail (again when it is renamed).
        /// </summary>
        private void WorkoutPage(string user, JsonNode detail)
        {
            var id = (int)detail["id"];
            var ftp = JsonNode.Parse(Find(user, "user/profile", "user/profile", null) ?? "{}")?["ftp"]?.GetValue<double>() ?? 200;
            var route = detail["recommendedRouteDetail"];
            JsonNode Field(string name) => detail[name]?.DeepClone();
            JsonObject Part(string part, int type, JsonObject value) => new JsonObject
            {
                ["address"] = new JsonObject { ["path"] = "WorkoutDetailScreen/" + part }, ["dataContainerType"] = type, ["entityType"] = 35, ["data"] = value
            };
            var page = new JsonObject
            {
                ["address"] = new JsonObject { ["path"] = "WorkoutDetailScreen", ["parameters"] = new JsonObject { ["workout-id"] = id.ToString() } },
                ["compositeContainerType"] = 0, ["metaData"] = new JsonObject { ["title"] = Field("name") },
                ["containers"] = new JsonArray(
                    Part("Header", 4, new JsonObject { ["name"] = Field("name"), ["description"] = Field("description"), ["duration"] = Field("duration"), ["tags"] = new JsonArray() }),
                    Part("Chart", 2, new JsonObject
                    {
                        ["id"] = id, ["userFtp"] = ftp, ["duration"] = Field("duration"), ["durationType"] = 4, ["segments"] = Field("intervals"),
                        ["routeId"] = int.TryParse(route?["id"]?.ToString(), out var routeId) ? routeId : 0, ["routeAscendedMeters"] = route?["ascendedMeters"]?.DeepClone(),
                        ["routeGeometry"] = route?["simplifiedGeometryPoints"]?.DeepClone()
                    }),
                    Part("Buttons", 1, new JsonObject
                    {
                        ["id"] = id, ["userFtp"] = ftp, ["routeCanBeChanged"] = true, ["workoutType"] = 0, ["routeId"] = routeId, ["routeName"] = route?["name"]?.DeepClone()
                    }))
            };
            data.Write(user, $"content/path=WorkoutDetailScreen/workout-id={id}", page.ToJsonString());
        }

        /// <summary>
        /// The answer for a path: this run's write, else the first file, each in the lookup order (see the top of the file), or null.
        /// </summary>
        private string Find(string user, string path, string template, IQueryCollection query)
        {
            var pairs = (query ?? new QueryCollection()).Select(q => q.Key + "=" + q.Value).ToList();
            var forms = Enumerable.Range(0, pairs.Count).Select(n => path + "/" + string.Join("/", pairs.Take(pairs.Count - n)))
                .Where(f => !f.Contains("..")).Append(path).Append(template).Distinct().ToList();
            var written = forms.Select(f => data.TryGetWritten(user ?? "", f, out var w) ? w : null).FirstOrDefault(w => w != null);
            if (written != null)
            {
                return written;
            }

            return forms.SelectMany(f => user == null ? new[] { "bff/" + f } : new[] { $"accounts/{user}/{f}", "bff/" + f })
                .Select(f => data.Text(f + ".json")).FirstOrDefault(t => t != null);
        }

        // JSON merge patch: objects merge field by field (names in any case), a null removes a field, anything else replaces.
        private static JsonNode Merge(JsonNode target, JsonNode patch)
        {
            if (patch is not JsonObject fields)
            {
                return patch?.DeepClone();
            }

            var result = target as JsonObject ?? new JsonObject();
            foreach (var (key, value) in fields)
            {
                var name = result.Select(f => f.Key).FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) ?? key;
                if (value == null) result.Remove(name);
                else result[name] = Merge(result[name], value);
            }

            return result;
        }

        private static Task Send(HttpContext context, int status, string json)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(json);
        }

        private static Route Match(string method, string path)
        {
            var segments = path.Split('/');
            return Routes.Select(r => new Route(r)).Where(r => r.Method == method && r.Segments.Length == segments.Length &&
                                                               r.Segments.Zip(segments).All(p => p.First.StartsWith("{") || p.First == p.Second))
                .OrderByDescending(r => r.Segments.Count(s => !s.StartsWith("{"))).FirstOrDefault();
        }

        private sealed class Route
        {
            public Route(string line)
            {
                var parts = line.Split(' ', 3);
                Method = parts[0];
                Template = parts[1];
                Segments = Template.Split('/');
                Empty = parts.Length > 2 ? parts[2] : null;
            }

            public string Method { get; }
            public string Template { get; }
            public string[] Segments { get; }
            public string Empty { get; }
        }
    }
}
