using System;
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
        }
    }
}
