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
            using var servers = AppServersProcess.Start();
            Directory.CreateDirectory(Path.Combine(player.Data, "persistent"));
            File.Copy(Path.Combine(player.Data, "app", "StreamingAssets", "sydenor.ini"), Path.Combine(player.Data, "persistent", "sydenor_debug.ini"));
            Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", "Android");
            try
            {
                lines = player.Run(TimeSpan.FromSeconds(150), PlayerRun.LogIn("anna@example.com", "anna-rides-1").Concat(new[]
                {
                    "wait 5", "click CloseButton", "click closeTutorialButton", "wait 2", "click ratebutton_2", "type feedbackInput The map could be bigger",
                    "click sendButton", "show", "click doneButton", "quit"
                }).ToArray());
            }
            finally
            {
                Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", null);
            }

            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/ratebox/rating 200"));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   \"Thank you!\""));
            Assert.DoesNotContain(lines, l => l.Contains("NullReferenceException"));
        }
    }
}
