// Part of the server stand-in (see Program.cs): the companion-app hub (/ar) and the server-events hub (/main). They take
// the bearer token as the app sends it and print what the app sends. POST /control/<method> on a hub's port, with a JSON
// array of arguments as the body, sends that hub message to the connected apps (?user=<id> to one user's): the server's
// part (server push) and the phone's part (companion-app actions).
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace Sydenor.AppServers
{
    public sealed record HubLabel(string Name);

    public sealed class AppHub : Hub
    {
        private readonly HubLabel label;

        public AppHub(HubLabel label)
        {
            this.label = label;
        }

        public override Task OnConnectedAsync()
        {
            Program.Print($"{label.Name} connected: user {Context.UserIdentifier}");
            return base.OnConnectedAsync();
        }

        // What the app sends on the companion hub.
        public void KeepAlive() => Received(nameof(KeepAlive));

        public void Handshake(JsonElement data) => Received(nameof(Handshake), data);

        public void StateUpdate(JsonElement data) => Received(nameof(StateUpdate), data);

        public void RideData(JsonElement data) => Received(nameof(RideData), data);

        public void SendAction(JsonElement type, JsonElement data) => Received(nameof(SendAction), type, data);

        // String arguments (the app sends JSON as text) are printed as they are.
        private void Received(string method, params JsonElement[] args) =>
            Program.Print($"{label.Name} <- {method} {string.Join(" ", args.Select(a => a.ValueKind == JsonValueKind.String ? a.GetString() : a.GetRawText()))} from user {Context.UserIdentifier}");
    }

    public static class Hubs
    {
        public static void Map(WebApplication app, string path, Tokens tokens)
        {
            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments(path))
                {
                    var user = tokens.UserOf(context, out _);
                    if (user == null)
                    {
                        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return;
                    }

                    context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user) }, "Bearer"));
                }

                await next();
            });
            app.MapHub<AppHub>(path);
            app.MapPost("/control/{method}", async (string method, HttpContext context, IHubContext<AppHub> hub, HubLabel label) =>
            {
                var args = await JsonSerializer.DeserializeAsync<JsonElement[]>(context.Request.Body) ?? new JsonElement[0];
                var user = context.Request.Query["user"].ToString();
                var clients = user.Length > 0 ? hub.Clients.User(user) : hub.Clients.All;
                await clients.SendCoreAsync(method, System.Array.ConvertAll(args, a => (object)a));
                Program.Print($"{label.Name} -> {method} {string.Join(" ", args.Select(a => a.GetRawText()))} to {(user.Length > 0 ? "user " + user : "all users")}");
            });
        }
    }
}
