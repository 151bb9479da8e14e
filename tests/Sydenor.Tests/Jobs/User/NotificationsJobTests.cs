using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.User
{
    public class NotificationsJobTests
    {
        [Fact]
        public void Anna_reads_her_notifications_tries_to_join_a_friend_who_is_not_riding_and_gets_the_servers_pop_up_for_a_request()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // Dora has asked her 20 times: more notifications than the list shows, so it reuses its rows as it scrolls.
            for (var i = 0; i < 20; i++) Riders.AskFriend("dora@example.com", "dora-rides-4", "rider-anna");
            // Once Anna has read her notifications, Ben asks her to be friends: the server pushes it to her app.
            var ben = Task.Run(() =>
            {
                servers.WaitForLine(l => l.Contains("bff POST /arapp-bff/notifications/seen"), TimeSpan.FromSeconds(240));
                Riders.AskFriend("ben@example.com", "ben-rides-2", "rider-anna");
            });

            var lines = Riders.AnnaOnDashboard(player, new[]
            {
                "click Notifications/Background", "wait 2", "key Tab"
            }.Concat(Enumerable.Repeat("key Down", 24)).Concat(new[]
            {
                // Scrolled to the end. Dan rode this morning and is offline now: there is no ride to join.
                "show",
                "key Return", "wait 2", "show", "click closeButton", "wait 8", "show", "click Accept_button", "wait 2", "quit"
            }).ToArray());
            ben.Wait();

            Assert.Contains(lines, l => l.EndsWith("PLAYER show   \"Carla is riding Lakeside Loop right now\""));
            Assert.Contains(lines, l => l.EndsWith("\"Your friend could not be joined right now.\""));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/notifications/seen 204"));
            Assert.Contains(servers.Lines, l => l.Contains("events-hub -> EntityUpdate {\"name\":\"notification-created\"") && l.EndsWith("to user rider-anna"));
            Assert.Contains(lines, l => l.EndsWith("\"Ben wants to be your friend\""));
            // Ben's is the 21st request; the Join button of a reused row ran no request's action of an earlier row.
            Assert.Equal("fr-21", Assert.Single(servers.Lines.Where(l => l.Contains("/accept ")).Select(l => Regex.Match(l, "requests/(fr-\\d+)/accept 200").Groups[1].Value)));
        }
    }
}
