using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.User
{
    /// <summary>
    /// The riders of the social jobs: Anna's first start up to her dashboard, and what another rider's app (or the riders'
    /// portal, where the app sends friend management) asks the server stand-in for with that rider's own token.
    /// </summary>
    internal static class Riders
    {
        /// <summary>
        /// Runs the player from Anna's typed login at a first start, past the start-up screens (trainer check, tutorial), each
        /// closed once it shows, then the commands on the dashboard.
        /// </summary>
        public static List<string> AnnaOnDashboard(PlayerRun player, params string[] commands) => player.Run(TimeSpan.FromSeconds(300), send =>
        {
            foreach (var command in PlayerRun.LogIn("anna@example.com", "anna-rides-1")) send(command);
            foreach (var (screen, close) in new[] { ("AutoscanCheckScreenDesktop", "click CloseButton"), ("NewUserTutorialDesktopScreen", "click closeTutorialButton") })
            {
                Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER screens: DashboardContentScreen > " + screen), TimeSpan.FromSeconds(90)), screen);
                send(close);
            }
            foreach (var command in commands) send(command);
        });

        public static void AskFriend(string email, string password, string toFirebaseUid)
        {
            using var http = new HttpClient();
            var token = http.PostAsync("http://127.0.0.1:5001/oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = email, ["password"] = password
            })).Result;
            using var answer = JsonDocument.Parse(token.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
            using var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:5004/arapp-bff/friends/requests")
            {
                Content = new StringContent(JsonSerializer.Serialize(new { toFirebaseUid }), Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", answer.RootElement.GetProperty("access_token").GetString());
            http.Send(request).EnsureSuccessStatusCode();
        }
    }
}
