// Part of the server stand-in (see Program.cs): the BFF's answers whose writes show up in later reads where the generic rule
// (POST changes nothing) doesn't do it. Friend requests: a request is pending until its receiver accepts or declines it;
// the receiver gets a notification with both actions, pushed as "notification-created"; accepting makes the two friends
// (each in the other's list, read by GET friends, friends/{uid}, friends/count and the friends overview page; a friendship
// in one rider's list of the data is put in the other's at the start) and pushes
// "ContentUpdated" for that page. Notifications: a page of the list is given by offset and limit; seen marks and impressions are kept. Avatar: a saved setup is the one
// GET avatars/<user id> reads (a rider with none wears the default preset of the profile's gender); a rider with no owned list
// of a category owns the parts of her setup in it. Wallet: a charge buys a catalog part or preset with coins (the balance
// drops, the item is owned); with too few coins it is refused and nothing changes.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Sydenor.AppServers
{
    public sealed partial class Bff
    {
        private readonly ConcurrentDictionary<string, FriendRequest> friendRequests = new ConcurrentDictionary<string, FriendRequest>();
        private int lastFriendRequest;

        /// <summary>
        /// Sends a message of the server-events hub to one user (set by Program once the hub listens).
        /// </summary>
        public Func<string, string, JsonNode, Task> PushMessage { get; set; } = (user, method, argument) => Task.CompletedTask;

        private sealed record FriendRequest(string From, string To)
        {
            public string State { get; set; } = "pending";
        }

        /// <summary>
        /// Answers the request when it is one of the rules above; false leaves it to the generic rule.
        /// </summary>
        private async Task<bool> AnswerSocial(HttpContext context, Route route, string user, Func<string, string> value)
        {
            var request = context.Request;
            switch (route.Method + " " + route.Template)
            {
                case "POST friends/requests":
                {
                    var to = (await JsonNode.ParseAsync(request.Body))?["toFirebaseUid"]?.ToString();
                    var sender = Profile(user);
                    if (to == null || to == user || Profile(to) == null)
                        await Send(context, 400, "{\"code\":\"INVALID_FRIEND_REQUEST\",\"message\":\"No such rider to ask\"}");
                    else if (Friends(user).Any(f => (string)f["firebaseUid"] == to))
                        await Send(context, 409, "{\"code\":\"ALREADY_FRIENDS\",\"message\":\"Already friends\"}");
                    else
                    {
                        var id = "fr-" + Interlocked.Increment(ref lastFriendRequest);
                        friendRequests[id] = new FriendRequest(user, to);
                        JsonArray Actions() => new JsonArray(
                            new JsonObject { ["text"] = "Accept", ["onPressText"] = "Accepted", ["appActionUrl"] = "com.sydenor://accept-friend-request?friend-request-id=" + id, ["impression"] = 1 },
                            new JsonObject { ["text"] = "Decline", ["onPressText"] = "Declined", ["appActionUrl"] = "com.sydenor://reject-friend-request?friend-request-id=" + id, ["impression"] = 2 });
                        var name = (string)sender?["username"];
                        var notification = new JsonObject
                        {
                            ["id"] = id, ["type"] = 3, ["status"] = 0, ["userImpression"] = 0,
                            ["notificationCenter"] = new JsonObject { ["message"] = name + " wants to be your friend", ["actions"] = Actions() },
                            ["popUp"] = new JsonObject { ["title"] = "Friend request", ["subTitle"] = name + " wants to be your friend", ["actions"] = Actions() }
                        };
                        var list = Notifications(to);
                        list.Insert(0, notification);
                        data.Write(to, "notifications", list.ToJsonString());
                        context.Response.StatusCode = StatusCodes.Status204NoContent;
                        await PushMessage(to, "EntityUpdate", new JsonObject { ["name"] = "notification-created", ["firebaseUid"] = to, ["itemId"] = id });
                    }

                    return true;
                }
                case "POST friends/requests/{requestId}/accept":
                case "POST friends/requests/{requestId}/reject":
                {
                    if (!friendRequests.TryGetValue(value("requestId"), out var friendRequest) || friendRequest.To != user || friendRequest.State != "pending")
                    {
                        await Send(context, 404, "{\"code\":\"FRIEND_REQUEST_NOT_FOUND\",\"message\":\"No pending friend request\"}");
                        return true;
                    }

                    friendRequest.State = route.Template.EndsWith("accept") ? "accepted" : "declined";
                    if (friendRequest.State == "declined")
                    {
                        context.Response.StatusCode = StatusCodes.Status204NoContent;
                        return true;
                    }

                    var friend = AddFriend(friendRequest.To, friendRequest.From);
                    AddFriend(friendRequest.From, friendRequest.To);
                    await Send(context, 200, friend.ToJsonString());
                    foreach (var uid in new[] { friendRequest.From, friendRequest.To })
                        await PushMessage(uid, "ContentUpdated", new JsonObject { ["addresses"] = new JsonArray(new JsonObject { ["path"] = "FriendsOverviewScreen" }), ["firebaseUid"] = uid });
                    return true;
                }
                case "GET friends/{friendUid}":
                {
                    var friend = Friends(user).FirstOrDefault(f => (string)f["firebaseUid"] == value("friendUid"));
                    await Send(context, friend == null ? 404 : 200, friend?.ToJsonString() ?? "{\"code\":\"NOT_FOUND\",\"message\":\"Not a friend\"}");
                    return true;
                }
                case "GET friends/count":
                {
                    var (online, offline) = Count(Friends(user));
                    await Send(context, 200, new JsonObject { ["onlineFriendsCount"] = online, ["offlineFriendsCount"] = offline }.ToJsonString());
                    return true;
                }
                case "GET content" when request.Query["path"] == "FriendsOverviewScreen":
                {
                    var friends = Friends(user);
                    var (online, offline) = Count(friends);
                    JsonObject Address(string path) => new JsonObject { ["path"] = path, ["parameters"] = new JsonObject() };
                    var tiles = friends.Select(f => (JsonNode)new JsonObject
                    {
                        ["address"] = Address("FriendsOverviewScreen/friend-" + f["firebaseUid"]), ["dataContainerType"] = 14, ["entityType"] = 11,
                        ["data"] = new JsonObject { ["data"] = f.DeepClone() }
                    });
                    var page = new JsonObject
                    {
                        ["address"] = Address("FriendsOverviewScreen"), ["compositeContainerType"] = 0, ["canLoadMore"] = false, ["preload"] = false,
                        ["metaData"] = new JsonObject { ["title"] = "Friends" },
                        ["containers"] = new JsonArray(
                            new JsonObject
                            {
                                ["address"] = Address("FriendsOverviewScreen/header"), ["dataContainerType"] = 4, ["entityType"] = 11,
                                ["data"] = new JsonObject { ["offlineFriendsCount"] = offline, ["onlineFriendsCount"] = online, ["title"] = "Friends" }
                            },
                            new JsonObject
                            {
                                ["address"] = Address("FriendsOverviewScreen/friends"), ["compositeContainerType"] = 2, ["canLoadMore"] = false, ["preload"] = false,
                                ["metaData"] = new JsonObject { ["title"] = "Friends" }, ["containers"] = new JsonArray(tiles.ToArray())
                            })
                    };
                    await Send(context, 200, page.ToJsonString());
                    return true;
                }
                case "GET notifications":
                {
                    // One page of the list, newest first.
                    int Number(string name, int otherwise) => int.TryParse(request.Query[name], out var n) ? n : otherwise;
                    var page = Notifications(user).Skip(Number("offset", 0)).Take(Number("limit", int.MaxValue)).Select(n => n.DeepClone());
                    await Send(context, 200, new JsonArray(page.ToArray()).ToJsonString());
                    return true;
                }
                case "POST notifications/seen":
                case "POST notifications/{notificationId}/impression":
                {
                    var body = await JsonNode.ParseAsync(request.Body);
                    var ids = route.Template.EndsWith("seen") ? body?["notificationIds"]?.AsArray().Select(i => (string)i).ToList() : new() { value("notificationId") };
                    var list = Notifications(user);
                    foreach (var notification in list.Where(n => ids.Contains((string)n["id"])))
                    {
                        if (route.Template.EndsWith("seen")) notification["status"] = 1;
                        else notification["userImpression"] = body?["impression"]?.DeepClone();
                    }

                    data.Write(user, "notifications", list.ToJsonString());
                    context.Response.StatusCode = StatusCodes.Status204NoContent;
                    return true;
                }
                case "GET avatars/{firebaseUid}":
                    await Send(context, 200, Setup(user, value("firebaseUid")).ToJsonString());
                    return true;
                case "GET avatars/parts/categories/{categoryId}":
                    await Send(context, 200, Owned(user, value("categoryId")).ToJsonString());
                    return true;
                case "PUT avatars":
                {
                    // The user's own setup is what GET avatars/<user id> reads.
                    var setup = Merge(Setup(user, user), await JsonNode.ParseAsync(request.Body));
                    data.Write(user, "avatars/" + user, setup.ToJsonString());
                    await Send(context, 200, setup.ToJsonString());
                    return true;
                }
                case "POST wallet/charges":
                {
                    var body = await JsonNode.ParseAsync(request.Body);
                    var id = (string)body?["resourceId"];
                    var presets = (string)body?["resourceType"] == "preset";
                    var item = Json(user, presets ? "avatars/presets" : "avatars/parts")?[presets ? "presets" : "parts"]?.AsArray()
                        .FirstOrDefault(p => (string)p["id"] == id);
                    var balance = (int?)Json(user, "wallet/balance")?["amount"] ?? 0;
                    var price = (int?)item?["price"];
                    if (price == null)
                        await Send(context, 404, "{\"code\":\"NOT_FOR_SALE\",\"message\":\"No such item for sale\"}");
                    else if (price > balance)
                        await Send(context, 400, "{\"code\":\"INSUFFICIENT_FUNDS\",\"message\":\"Not enough coins\"}");
                    else
                    {
                        var amount = new JsonObject { ["amount"] = balance - price };
                        data.Write(user, "wallet/balance", amount.ToJsonString());
                        var owned = presets ? "avatars/presets/available" : "avatars/parts/categories/" + item["category"];
                        var list = presets ? Json(user, owned) ?? new JsonObject() : Owned(user, (string)item["category"]);
                        var key = presets ? "presets" : "parts";
                        list[key] ??= new JsonArray();
                        list[key].AsArray().Add(presets ? item.DeepClone() : new JsonObject { ["id"] = id });
                        data.Write(user, owned, list.ToJsonString());
                        await Send(context, 200, amount.ToJsonString());
                    }

                    return true;
                }
            }

            return false;
        }

        private JsonNode Json(string user, string path) => Find(user, path, path, null) is { } json ? JsonNode.Parse(json) : null;

        private JsonNode Profile(string uid) => uid == null ? null : Json(uid, "user/profile");

        /// <summary>
        /// A rider's avatar setup: the saved one, else that of the rider's gender's default preset (the first of that gender,
        /// as the app takes it), else none.
        /// </summary>
        private JsonNode Setup(string user, string uid) => Json(user, "avatars/" + uid) ??
            (Json(user, "avatars/presets")?["presets"]?.AsArray().FirstOrDefault(p => string.Equals((string)p["gender"], (string)Profile(uid)?["gender"], StringComparison.OrdinalIgnoreCase)) is { } preset
                ? new JsonObject { ["presetId"] = preset["id"]?.DeepClone(), ["parts"] = preset["parts"]?.DeepClone() }
                : new JsonObject());

        /// <summary>
        /// The parts a rider owns in a category: her list of it, else the parts of her setup in it.
        /// </summary>
        private JsonNode Owned(string user, string category) => Json(user, "avatars/parts/categories/" + category) ??
            new JsonObject { ["parts"] = new JsonArray(Setup(user, user)["parts"]?.AsArray().Where(p => (string)p["category"] == category)
                .Select(p => (JsonNode)new JsonObject { ["id"] = p["id"]?.DeepClone() }).ToArray() ?? Array.Empty<JsonNode>()) };

        private JsonArray Friends(string user) => Json(user, "friends") as JsonArray ?? new JsonArray();

        private JsonArray Notifications(string user) => Json(user, "notifications") as JsonArray ?? new JsonArray();

        private static (int Online, int Offline) Count(JsonArray friends)
        {
            var offline = friends.Count(f => (int?)f["onlineState"]?["state"] is null or 0);
            return (friends.Count - offline, offline);
        }

        /// <summary>
        /// Puts the other rider in the user's list (offline, as the profile gives them), unless already there, and returns the entry.
        /// </summary>
        private JsonNode AddFriend(string user, string other)
        {
            var friends = Friends(user);
            if (friends.FirstOrDefault(f => (string)f["firebaseUid"] == other) is { } known) return known.DeepClone();
            var profile = Profile(other);
            var friend = new JsonObject
            {
                ["firebaseUid"] = other, ["userName"] = profile?["username"]?.DeepClone(), ["countryCode"] = profile?["countryCode"]?.DeepClone(),
                ["gender"] = profile?["gender"]?.DeepClone(), ["age"] = DateTime.TryParse((string)profile?["birthDate"], out var born) ? (int)((DateTime.UtcNow - born).TotalDays / 365.25) : 0,
                ["careerLevel"] = new JsonObject { ["id"] = "1", ["title"] = "Level 1", ["badgeUrl"] = null },
                ["onlineState"] = new JsonObject { ["state"] = 0, ["entityType"] = 0 }
            };
            friends.Add(friend);
            data.Write(user, "friends", friends.ToJsonString());
            return friend.DeepClone();
        }
    }
}
