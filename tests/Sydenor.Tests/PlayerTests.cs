using System;
using System.IO;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void Commands_take_a_first_run_from_the_onboarding_to_a_login_attempt()
        {
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(120),
                "click signInButton", "show", "type EmailInput rider@example.com", "click LoginButton", "quit");

            Assert.Contains(lines, l => l.EndsWith("PLAYER screens: LoginScreenDesktop"));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   [type] EmailInput"));
            // No server runs in the tests: the login's email check is refused.
            Assert.Contains(lines, l => l.Contains("LoginScreenController: Network error occured during email validation") && l.Contains("Connection refused"));

            // A second start as an Android phone (its server table in persistent/), with the servers: Anna's app-rating prompt.
            // Clicks play inside the frame, so the dialog each click opens is placed on its placeholder screen before it starts:
            // two stars open the feedback dialog, its send the thank-you dialog, with no exception.
            // Then her route's pace partner's edit, with no power zones of hers (an empty answer), throws in its click: the
            // exception is logged, as the engine does, and the next command runs.
            using var servers = AppServersProcess.Start();
            File.WriteAllText(Path.Combine(servers.DataFolder, "accounts", "rider-anna", "user", "zones.json"), "[]");
            Directory.CreateDirectory(Path.Combine(player.Data, "persistent"));
            File.Copy(Path.Combine(player.Data, "app", "StreamingAssets", "sydenor.ini"), Path.Combine(player.Data, "persistent", "sydenor_debug.ini"));
            Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", "Android");
            try
            {
                lines = player.Run(TimeSpan.FromSeconds(150), PlayerRun.LogIn("anna@example.com", "anna-rides-1").Concat(new[]
                {
                    "wait 5", "click CloseButton", "click closeTutorialButton", "wait 2", "click ratebutton_2", "type feedbackInput The map could be bigger",
                    "click sendButton", "show", "click doneButton", "click Item-1", "click Setup", "click CloseButton", "click ManageButton",
                    "wait 1", "click EditButton", "show", "quit"
                }).ToArray());
            }
            finally
            {
                Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", null);
            }

            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/ratebox/rating 200"));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   \"Thank you!\""));
            var edit = lines.FindIndex(l => l.EndsWith("PLAYER > click EditButton"));
            Assert.True(edit > 0, string.Join(Environment.NewLine, lines));
            Assert.DoesNotContain(lines.Take(edit), l => l.Contains("NullReferenceException"));
            var clicked = lines.Skip(edit).TakeWhile(l => !l.EndsWith("PLAYER > show")).ToList();
            Assert.True(clicked.Any(l => l.StartsWith("[Exception] System.NullReferenceException")) && clicked.Any(l => l.Contains("EditPacePartnerScreen.Set")),
                string.Join(Environment.NewLine, lines));
            Assert.Contains(lines.Skip(edit), l => l.EndsWith("PLAYER show RidePartnerManagementScreen"));
        }
    }
}
