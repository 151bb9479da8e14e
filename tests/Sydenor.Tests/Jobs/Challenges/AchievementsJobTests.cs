/*
 * Drives the app through a script of clicks and waits against local servers, then slices the
 * player's log at the command echoes to check what each screen showed and which server request was
 * made.
 */
using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Challenges
{
    /// <summary>
    /// Achievements from the user menu and one achievement's detail; the visited countries from the quest log's explorer
    /// quest, whose call to action is the app's link to them.
    /// </summary>
    public class AchievementsJobTests
    {
        [Fact]
        public void A_rider_opens_the_achievements_an_achievement_and_the_visited_countries()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // The script continues from EventDetailJobTests.LogIn; each show dumps the current
            // screen to the log, and the two menuback_0 clicks return from the detail and the list
            // before the weekly goals are opened.
            var lines = player.Run(TimeSpan.FromSeconds(180), EventDetailJobTests.LogIn.Concat(new[]
            {
                "key Escape", "wait 2", "click AchievementsButton", "wait 4", "show", "click TileContainerView", "wait 4", "show",
                // Its description, too long for the page's two lines, in full in a dialog.
                "click subtitleWidget", "wait 1", "show", "click closeButton", "wait 1",
                "click menuback_0", "wait 1", "click menuback_0", "wait 2",
                "click Weekly goalsButton", "wait 4", "click TileContainerView", "wait 4", "click CtaButton", "wait 4", "show", "quit"
            }).ToArray());

            var all = string.Join(Environment.NewLine, lines);
            // Between takes the lines from the first one containing from up to, but not including,
            // the next one containing to; if from never appears the result is empty, so checks on
            // it fail.
            string[] Between(string from, string to) => lines.SkipWhile(l => !l.Contains(from)).TakeWhile(l => !l.Contains(to)).ToArray();
            var achievements = Between("> click AchievementsButton", "> click TileContainerView");
            // Passing the whole log as the message prints it when the assertion fails.
            Assert.True(achievements.Any(l => l.Contains("\"Everesting\"")), all);
            Assert.Contains(achievements, l => l.Contains("\"1 / 3\""));
            var detail = Between("> click TileContainerView", "> click menuback_0");
            Assert.Contains(detail, l => l.Contains("\"Ride 1000 km in total. Every ride counts"));
            var description = Between("> click subtitleWidget", "> click closeButton");
            Assert.Contains(description, l => l.EndsWith("PLAYER show   \"Ride 1000 km in total. Every ride counts, on any route, in a workout or an event, "
                + "indoors with the app; the kilometres of a ride are added when it is saved, and the reward, a jersey for your avatar, is yours as soon as "
                + "the thousandth kilometre is done.\""));
            Assert.Contains(description, l => l.EndsWith("PLAYER show   [click] closeButton"));
            // No closeButton click is offered before the subtitle is clicked, so the dialog with
            // the full text opens only then.
            Assert.DoesNotContain(Between("> click TileContainerView", "> click subtitleWidget"), l => l.EndsWith("[click] closeButton"));
            Assert.Contains(detail, l => l.Contains("\"1000 km jersey\""));
            // Everything after the call to action belongs to the visited-countries page, the last
            // screen of the script.
            var countries = lines.SkipWhile(l => !l.Contains("> click CtaButton")).ToList();
            Assert.Contains(countries, l => l.Contains("\"Countries visited\""));
            Assert.Contains(countries, l => l.Contains("[click] CountryItemView_Sweden"));
            Assert.Contains(countries, l => l.Contains("[click] CountryItemView_Austria"));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff GET /arapp-bff/career/visited-countries 200"));
        }
    }
}
