using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.User
{
    public class FriendsJobTests
    {
        [Fact]
        public void Anna_declines_Cleo_accepts_Ben_and_Dora_twice_sees_each_once_among_her_friends_and_joins_Carla_on_her_route_up_to_the_licence_check()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            Riders.AskFriend("ben@example.com", "ben-rides-2", "rider-anna");
            Riders.AskFriend("cleo@example.com", "cleo-rides-3", "rider-anna");
            Riders.AskFriend("dora@example.com", "dora-rides-4", "rider-anna");
            Riders.AskFriend("dora@example.com", "dora-rides-4", "rider-anna");

            var lines = Riders.AnnaOnDashboard(player, new[]
            {
                // The requests wait in her notifications, newest (Dora's two) first: she accepts both of Dora's.
                "click Notifications/Background", "wait 2", "click primaryButton", "wait 1", "click primaryButton", "wait 1",
                "click secondaryButton", "wait 1", "click primaryButton", "wait 1", "click closeButton",
                "click MenuButton", "click FriendsButton", "wait 2", "show",
                // Carla is riding Lakeside Loop: her detail, and a ride joining her (the sensors are found and kept first).
                "click TileContainerView", "wait 2", "show", "click actionButton", "wait 12", "click saveAndCloseButton", "wait 5", "quit"
            });

            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/friends/requests/fr-2/reject 204"));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/friends/requests/fr-1/accept 200"));
            var friends = lines.SkipWhile(l => !l.EndsWith("PLAYER > click FriendsButton")).TakeWhile(l => !l.EndsWith("PLAYER > click TileContainerView")).ToList();
            Assert.Contains(friends, l => l.EndsWith("PLAYER show     \"Ben\""));
            Assert.Contains(friends, l => l.EndsWith("PLAYER show     \"Dan\""));
            Assert.DoesNotContain(friends, l => l.EndsWith("\"Cleo\""));
            // Dora, accepted twice, is in the list once.
            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/friends/requests/fr-3/accept 200"));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/friends/requests/fr-4/accept 200"));
            Assert.Single(friends, l => l.EndsWith("PLAYER show     \"dora\""));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   \"Carla\""));
            Assert.Contains(lines, l => l.Contains("PLAYER screens: ") && l.EndsWith("FriendDetailOverlayScreen > TrainingLoadingScreen"));
            // The ride goes as far as the licence: the device limit refuses an unpaid rider.
            Assert.Contains(lines, l => l.Contains("Error during training enter [Err: \"SubscriptionDeviceNotAllowed\"]"));
        }
    }
}
