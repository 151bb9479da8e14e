/*
 * Runs the login screen through PlayerRun scripts against servers started by AppServersProcess,
 * then reads the player's log and the servers' request log. Runs by the same PlayerRun keep the
 * app's saved data, so a later run starts with what an earlier one left, such as remembered
 * accounts, a logged-in user or the chosen language. Shows groups the log into one entry per show
 * command so tests can assert on whole screens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Start
{
    /// <summary>
    /// The login screen's jobs against the server stand-in, from a first start: typed login, remembered accounts, the
    /// links the screen opens, the onboarding and unfinished account, and the language.
    /// </summary>
    public class LoginJobTests
    {
        /// <summary>
        /// Time bound passed to every PlayerRun.Run call.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(150);

        [Fact]
        public void An_empty_email_and_a_wrong_password_are_refused_and_the_right_one_logs_in()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(Bound, "click signInButton", "click LoginButton", "show", "type EmailInput anna@example.com", "click LoginButton",
                "type PasswordInput anna-rides-2", "click LoginButton", "show", "type PasswordInput anna-rides-1", "click LoginButton", "wait 2", "quit");

            // The first toast splits the log: the empty email's field message must come before it,
            // and the server's error text on the very next line.
            var refused = lines.FindIndex(l => l.Contains("PLAYER show toast"));
            Assert.True(refused > 0, string.Join(Environment.NewLine, lines));
            // The field's own message on the empty email, before any request.
            Assert.Contains(lines.Take(refused), l => l.Contains("PLAYER show     \"signupEmailOnlyFieldError\"") || l.Contains("Enter a valid email address."));
            Assert.Contains("PLAYER show   \"Wrong email or password.\"", lines[refused + 1]);
            Assert.Contains(lines.Skip(refused), l => l.Contains("LoginManager: User \"rider-anna\" logged in"));
            // Exactly one rejected token request shows that the empty email never reached the
            // server.
            Assert.Single(servers.Lines, l => l.Contains("api POST /oauth/token 400"));
        }

        [Fact]
        public void A_remembered_account_is_removed_and_another_picked_to_log_in()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // The first run logs in and quits, leaving the account remembered and logged in, so
            // the next run starts by logging out through the menu.
            player.Run(Bound, PlayerRun.LogIn("anna@example.com", "anna-rides-1").Concat(new[] { "wait 3", "quit" }).ToArray());

            // Dora's account is unfinished: its screen's button logs her out, back to the login screen with both remembered.
            var lines = player.Run(Bound, "wait 3", "click CloseButton", "click closeTutorialButton", "click MenuButton", "click LogoutButton",
                "type EmailInput dora@example.com", "click LoginButton", "type PasswordInput dora-rides-4", "click LoginButton", "wait 4",
                "click ctaButton", "show", "click UIButton", "show", "click UserListViewItem", "wait 3", "quit");

            // Two entries: the remembered-account list before and after the UIButton click, which
            // removes the unfinished account while the other one stays.
            var shows = Shows(lines);
            Assert.True(shows.Count == 2, string.Join(Environment.NewLine, lines));
            Assert.Contains("\"dora@example.com\"", shows[0]);
            Assert.Contains("\"Anna\"", shows[0]);
            Assert.DoesNotContain("\"dora@example.com\"", shows[1]);
            Assert.Contains("\"Anna\"", shows[1]);
            Assert.Contains(lines.SkipWhile(l => !l.Contains("> click UserListViewItem")), l => l.Contains("LoginManager: User \"rider-anna\" logged in"));
        }

        [Fact]
        public void The_links_open_sign_up_with_the_email_password_reset_and_the_social_login_page()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // This run opens three links: the sign-up button, the call to action after the first
            // typed email, and the forgotten-password link after the second.
            var lines = player.Run(Bound, "click signInButton", "click urlButton", "type EmailInput carl@example.com", "click LoginButton",
                "click ctaButton", "click UnfinishedAccountScreenBase", "click signInButton", "type EmailInput ben@example.com", "click LoginButton",
                "click ForgottenPassword", "quit");
            // The social login is offered on phones only.
            Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", "IPhonePlayer");
            // The platform variable is cleared in finally, even when the run throws, so later
            // tests see the default platform.
            try
            {
                lines.AddRange(player.Run(Bound, "click signInButton", "click AppleLoginButton", "quit"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", null);
            }

            // Takes everything after URL, in the order the links were opened across both runs,
            // because the second run's lines were appended; the sign-up link carries the typed
            // email with the @ percent-encoded.
            var opened = lines.Where(l => l.Contains("PLAYER opens URL ")).Select(l => l.Substring(l.IndexOf("URL ") + 4)).ToList();
            Assert.Equal(new[]
            {
                "http://127.0.0.1:5007/sign-up", "http://127.0.0.1:5007/sign-up/create-profile?email=carl%40example.com",
                "http://127.0.0.1:5007/password-reset", "http://127.0.0.1:5007/login/social"
            }, opened);
        }

        [Fact]
        public void The_onboarding_pages_turn_and_an_unfinished_account_is_sent_to_the_web()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // Three show commands: on the first onboarding page after a Prev click, after two Next
            // clicks, and after the unfinished account's login.
            var lines = player.Run(Bound, "click PrevButton", "show", "click NextButton", "click NextButton", "show", "click signInButton",
                "type EmailInput dora@example.com", "click LoginButton", "type PasswordInput dora-rides-4", "click LoginButton", "wait 4", "show",
                "click ctaButton", "quit");

            var shows = Shows(lines);
            Assert.True(shows.Count == 3, string.Join(Environment.NewLine, lines));
            // Back from the first page stays there; two pages on, the third shows alone.
            // The first screen shows the stand-in's texts: the splash loads them before it.
            Assert.Contains("\"Ride the world\"", shows[0]);
            // Shows joins a screen's lines with newlines and keeps their indentation, so a button
            // and its caption can be matched as one string.
            Assert.Contains("[click] signInButton\n    \"Log in to Sydenor\"", shows[0]);
            Assert.Contains("\"Ride together\"", shows[1]);
            Assert.DoesNotContain("\"Ride the world\"", shows[1]);
            Assert.StartsWith("UnfinishedAccountScreenBase", shows[2]);
            Assert.Contains("\"Set up your profile on the web to start riding.\"", shows[2]);
            // The unfinished account's call to action opens the subscription plans page, and after
            // that the account is logged out and the login screen is shown again.
            var web = lines.FindIndex(l => l.Contains("PLAYER opens URL http://127.0.0.1:5007/subscription/plans"));
            Assert.True(web > 0);
            Assert.Contains(lines.Skip(web), l => l.Contains("LoginManager: Logout of \"rider-dora\""));
            Assert.Contains(lines.Skip(web), l => l.EndsWith("PLAYER screens: LoginScreenDesktop"));
        }

        [Fact]
        public void German_picked_on_the_login_screen_comes_from_the_stand_in_stays_for_the_next_start_and_the_settings_change_it_back()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // The language already shown changes nothing; German reloads the screens.
            var lines = player.Run(Bound, "click signInButton", "click LanguageDropdown", "click item0", "click LanguageDropdown", "click item1",
                "show", "click signInButton", "type EmailInput anna@example.com", "click LoginButton", "type PasswordInput wrong", "click LoginButton", "show",
                "quit");
            // In the settings, German again changes nothing; English asks first, in German.
            var next = player.Run(Bound, new[] { "click signInButton", "show" }.Concat(PlayerRun.LogIn("anna@example.com", "anna-rides-1").Skip(1)).Concat(new[]
            {
                "wait 4", "click CloseButton", "click closeTutorialButton", "click MenuButton", "click SettingsButton", "wait 2",
                "click LanguageButton", "click Deutsch", "click LanguageButton", "click English", "show", "click JA", "wait 2", "quit"
            }).ToArray());

            var shows = Shows(lines);
            Assert.True(shows.Count == 2, string.Join(Environment.NewLine, lines));
            // The start's onboarding and German's; English again reloaded nothing.
            Assert.Equal(2, lines.Count(l => l.EndsWith("PLAYER screens: LoginScreenDesktop > LoginOnboardingScreenBase")));
            Assert.Contains("\"Bei Sydenor anmelden\"", shows[0]);
            Assert.Contains("\"Deutsch\"", shows[0]);
            Assert.Contains("\"Falsche E-Mail oder falsches Passwort.\"", shows[1]);
            var settings = Shows(next);
            Assert.True(settings.Count == 2, string.Join(Environment.NewLine, next));
            // The second start's login screen already shows German in the dropdown, so the choice
            // was saved.
            Assert.Contains("[click] LanguageDropdown\n    \"Deutsch\"", settings[0]);
            Assert.StartsWith("DashboardSettingsScreen", settings[1]);
            // After the English click, the settings screen asks in German whether to switch; JA
            // confirms it.
            Assert.Contains("\"DEUTSCH\"\n  \"Sprache auf English umstellen?\"", settings[1]);
            // Only one profile update reaches the server across both runs, since German picked
            // again in the settings sends none.
            Assert.Single(servers.Lines, l => l.Contains("bff PATCH /arapp-bff/user/profile 200"));
            // The confirmed English is written to settings.json under the player's data folder.
            Assert.Contains("\"LocalFallbackLanguage\":\"en\"", File.ReadAllText(Path.Combine(player.Data, "persistent", "data", "settings.json")));
        }

        /// <summary>
        /// Each show's lines, joined, from the top screen's name on (under an overlay screen the screens below it, and the toasts too).
        /// </summary>
        internal static List<string> Shows(List<string> lines)
        {
            // An entry opens at the first show line after a > show command echo; later show lines
            // of the same dump are appended with a newline. For example, > show, then show
            // LoginScreenDesktop, then show followed by an indented [click] signInButton give one
            // entry: LoginScreenDesktop, a newline, and the indented click line.
            var shows = new List<string>();
            var asked = false;
            foreach (var line in lines)
            {
                if (line.EndsWith("PLAYER > show")) asked = true;
                var at = line.IndexOf("PLAYER show ", StringComparison.Ordinal);
                if (at < 0) continue;
                // 12 is the length of the PLAYER show marker with its trailing space, so text is
                // what follows it.
                var text = line.Substring(at + 12);
                // An indented line or a toast never opens an entry, even right after a command; it
                // is joined to the previous entry.
                if (asked && !text.StartsWith(" ") && text != "toast") shows.Add(text);
                else shows[^1] += "\n" + text;
                // Any show line disarms the flag, so a second top-level screen name in the same
                // dump, as under an overlay, is appended rather than starting a new entry.
                asked = false;
            }

            return shows;
        }
    }
}
