using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Challenges
{
    /// <summary>
    /// Ben's two invitations on the Events tab: one to a private event accepted (a wrong passphrase first; the rider is
    /// registered and lands on the event's page), one declined (it leaves the tab).
    /// </summary>
    public class EventInvitationJobTests
    {
        [Fact]
        public void A_rider_accepts_one_invitation_and_declines_the_other()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(180), EventDetailJobTests.LogIn.Concat(new[]
            {
                "click EventsButton", "wait 3", "click Item-3", "wait 3", "click Accept", "wait 1", "type PasswordField uphill", "click ConfirmButton",
                "wait 2", "click Accept", "wait 1", "type PasswordField hills-7", "click ConfirmButton", "wait 4", "show",
                "click BackButton", "wait 3", "click Item-3", "wait 3", "click Reject", "wait 4", "show", "quit"
            }).ToArray());

            var all = string.Join(Environment.NewLine, lines);
            // The invited event is private: a wrong passphrase first, then the right one.
            var wrong = lines.FindIndex(l => l.Contains("Event registration API error 401: Wrong password entered."));
            var accepted = lines.FindIndex(wrong + 1, l => l.Contains("> click Accept"));
            var rejected = lines.FindIndex(l => l.Contains("> click Reject"));
            Assert.True(wrong >= 0 && accepted > wrong && rejected > accepted, all);
            // The invitation's page gives way to the event's own, where the rider is registered.
            var eventPage = lines.Skip(accepted).Take(rejected - accepted).ToList();
            Assert.Contains(eventPage, l => l.Contains("\"HILL REPEATS WITH BEN\""));
            Assert.Contains(eventPage, l => l.Contains("\"JOINED\""));
            Assert.Contains(eventPage, l => l.Contains("[click] Main \"CANCEL SIGN-UP\""));
            // After declining, the tab holds neither invitation.
            var tab = lines.Skip(rejected).ToList();
            Assert.Contains(tab, l => l.Contains("PLAYER show DashboardContentScreen"));
            Assert.Contains(tab, l => l.Contains("\"EVENING SPRINT RACE\""));
            Assert.DoesNotContain(tab, l => l.Contains("\"RECOVERY SPIN\"") || l.Contains("\"HILL REPEATS WITH BEN\""));

            var server = servers.Lines.ToList();
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/events/ev-hills/registration 400"));
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/events/ev-hills/registration 200"));
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/events/invitations/inv-recovery/reject 200"));
        }
    }
}
