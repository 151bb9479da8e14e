using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Challenges
{
    /// <summary>
    /// An event's detail from the Events tab: registration with a passphrase (a wrong one first), the start list, leaving,
    /// and entering the event that is open now, up to the training's licence check.
    /// </summary>
    public class EventDetailJobTests
    {
        // After the login the startup screens come: the sensor check and the dashboard tutorial, which the rider closes.
        internal static readonly string[] LogIn = PlayerRun.LogIn("anna@example.com", "anna-rides-1")
            .Concat(new[] { "wait 5", "click CloseButton", "wait 2", "click closeTutorialButton", "wait 2" }).ToArray();

        [Fact]
        public void A_rider_registers_with_the_passphrase_sees_the_start_list_leaves_and_enters_the_open_event()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(240), LogIn.Concat(new[]
            {
                "click EventsButton", "wait 3", "click Create an event", "wait 1", "click Item-1", "wait 3",
                "click Main", "wait 1", "type PasswordField guess", "click ConfirmButton", "wait 2",
                "click Main", "wait 1", "type PasswordField club-night-42", "click ConfirmButton", "wait 4", "show",
                "click StartList", "wait 3", "show", "click CloseButton", "wait 1",
                "click Main", "wait 4", "show", "click BackButton", "wait 2",
                "click Item-2", "wait 3", "click Main", "wait 15", "click saveAndCloseButton", "wait 5", "quit"
            }).ToArray());

            var all = string.Join(Environment.NewLine, lines);
            // The Events tab's create-event box opens the riders' portal's event creation, signed in.
            Assert.Contains(lines, l => l.Contains("PLAYER opens URL http://127.0.0.1:5006/auth/one-time-login?code=") && l.EndsWith("redirect=%2Fevents%2Fcreate"));
            var wrong = lines.FindIndex(l => l.Contains("Event registration API error 401: Wrong password entered."));
            var joined = lines.FindIndex(wrong + 1, l => l.Contains("\"JOINED\""));
            Assert.True(wrong >= 0 && joined > wrong, all);
            Assert.Contains(lines.Skip(joined).TakeWhile(l => !l.Contains("> click StartList")), l => l.Contains("\"2/20\""));
            var startList = lines.FindIndex(joined, l => l.Contains("PLAYER show StartListScreenDesktop"));
            Assert.Contains(lines.Skip(startList).TakeWhile(l => !l.Contains("> click CloseButton")), l => l.Contains("\"Anna\""));
            var left = lines.FindIndex(startList, l => l.Contains("[click] Main \"SIGN UP\""));
            Assert.True(left > startList, all);
            Assert.Contains(lines.Skip(startList).Take(left - startList), l => l.Contains("\"1/20\""));
            // The open event registers the rider on the way in; the ride stops at the device licence, which the stand-in refuses.
            Assert.Contains(lines.Skip(left), l => l.Contains("PLAYER screens: DashboardContentScreen > DetailContentScreen > TrainingLoadingScreen"));
            Assert.Contains(lines.Skip(left), l => l.Contains("SubscriptionDeviceNotAllowed"));

            var server = servers.Lines.ToList();
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/events/ev-club/registration 400"));
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/events/ev-club/registration 200"));
            Assert.Contains(server, l => l.EndsWith("bff DELETE /arapp-bff/events/ev-club/registration 200"));
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/events/ev-morning/registration 200"));
        }
    }
}
