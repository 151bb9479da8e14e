using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ArApp.Bff.Model.Content.Response.Workout;
using PeldaRia.UI;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.Tests.Support;
using Sydenor.UI;
using Sydenor.UI.UIToolkit.Detail;
using Xunit;

namespace Sydenor.Tests.Jobs.Rides
{
    /// <summary>
    /// The workouts tab's jobs from a typed login, against the server stand-in: browsing, searching and a workout's detail with
    /// its FTP settings; importing a workout file; training plans and the planned-rides calendar.
    /// </summary>
    public class WorkoutJobTests
    {
        // The start-up queue's trainer check and dashboard tour are closed, then the workouts tab is opened.
        private static readonly string[] StartUp = { "wait 3", "click CloseButton", "wait 1", "click closeTutorialButton", "wait 1", "click WorkoutsButton", "wait 2" };

        // The arrow keys' way from the back button to a workout page's Favorite, one below the other in the stand-in's column.
        private static readonly string[] ToFavorite = { "key Down", "key Right", "key Right", "key Down", "key Down", "key Down", "key Down", "key Down" };

        private static string[] LogIn(string who) => PlayerRun.LogIn($"{who}@example.com", who == "anna" ? "anna-rides-1" : "ben-rides-2");

        private static List<string> Run(PlayerRun player, string who, params string[] commands) =>
            player.Run(TimeSpan.FromSeconds(150), LogIn(who).Concat(StartUp).Concat(commands).Append("quit").ToArray());

        // The lines a show printed, from the command that asked for it up to the next command.
        private static List<string> Shown(List<string> lines, int show) =>
            lines.SkipWhile(l => !l.EndsWith("PLAYER > show") || show-- > 0).Skip(1).TakeWhile(l => !l.Contains("PLAYER > ")).ToList();

        private static string Dump(IEnumerable<string> lines) => string.Join(Environment.NewLine, lines);

        [Fact]
        public void A_workout_is_found_by_a_tag_and_part_of_its_name_shown_in_detail_and_the_riders_ftp_is_set_and_shown_there()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = Run(player, "anna", new[] { "click Item-3", "wait 2", "click FTP test", "wait 1", "show", "click FTP test", "type SearchField sw", "show",
                    "type SearchField spot", "wait 1", "show", "click SWEET SPOT 3X8", "wait 2" }.Concat(ToFavorite)
                .Concat(new[] { "show", "click Favorite", "wait 1", "key Down", "show", "key Escape", "wait 2", "click SWEET SPOT 3X8", "wait 2" }).Concat(ToFavorite)
                .Concat(new[] { "show", "click Favorite", "wait 1", "key Down", "show", "click EditFtpButton",
                    "type ModifyFtpFieldContainer 2000", "show", "type ModifyFtpFieldContainer 230", "click CloseButton", "wait 2", "show", "click EditFtpButton", "show" }).ToArray());

            // A tag and a part of a name find the workouts that carry them (no answer is kept for either query).
            var tagged = Shown(lines, 0);
            Assert.True(tagged.Any(l => l.Contains("\"1 workout\"")) && tagged.Any(l => l.Contains("\"FTP TEST 20\"")) &&
                        !tagged.Any(l => l.Contains("SWEET SPOT")), Dump(lines));
            Assert.Contains(Shown(lines, 1), l => l.Contains("\"Type at least 3 characters\""));
            var found = Shown(lines, 2);
            Assert.True(found.Any(l => l.Contains("\"1 workout\"")) && found.Any(l => l.Contains("\"SWEET SPOT 3X8\"")) &&
                        !found.Any(l => l.Contains("ENDURANCE HOUR")), Dump(lines));
            var detail = Shown(lines, 3);
            Assert.True(detail.Any(l => l.Contains("show DetailContentScreen")) && detail.Any(l => l.Contains("[click] Start")), Dump(lines));
            Assert.Contains(detail, l => l.Contains("\"210 w\""));
            // The highlighted Favorite's tooltip, over the page, tells its state: a click favours the workout, the stand-in keeps it and
            // pushes the change, the open page reloads; opened again the page shows it favoured, and a second click removes it.
            Assert.Equal(new[] { "Add to favourites", "Remove from favourites", "Remove from favourites", "Add to favourites" },
                new[] { 3, 4, 5, 6 }.Select(n => Shown(lines, n).LastOrDefault(l => l.EndsWith("favourites\""))?.Split('"')[1]));
            Assert.Equal(2, servers.Lines.Count(l => l.Contains("bff PUT /arapp-bff/workouts/collections/") && l.EndsWith(" 204")));
            var server = servers.Lines.ToList();
            var pushed = server.FindIndex(l => l.Contains("events-hub -> ContentUpdated") && l.Contains("\"workout-id\":\"201\""));
            Assert.True(pushed >= 0 && server.Skip(pushed).Any(l => l.Contains("bff GET /arapp-bff/content?path=WorkoutDetailScreen&workout-id=201 200")), Dump(server));
            Assert.Contains(Shown(lines, 7), l => l.Contains("\"Enter an FTP between 50 and 999 W.\""));
            // The estimate is 95 % of her best 20 minutes' power among her records (236 W).
            var settings = Shown(lines, 7);
            var estimate = settings.FindIndex(l => l.EndsWith("\"Estimate my FTP\""));
            Assert.True(estimate > 0 && settings[estimate + 1].EndsWith("\"224\""), Dump(lines));
            // The saved FTP is the rider's on the workout's page.
            Assert.True(Shown(lines, 8).Any(l => l.Contains("\"230 w\"")) && !Shown(lines, 8).Any(l => l.Contains("\"210 w\"")), Dump(lines));
            Assert.Contains(Shown(lines, 9), l => l.Contains("[type] ModifyFtpFieldContainer \"230\""));
            Assert.Contains(servers.Lines, l => l.Contains("bff GET /arapp-bff/workouts/search?searchTerm=spot&"));
            Assert.Contains(servers.Lines, l => l.Contains("bff GET /arapp-bff/workouts/search?searchTerm=&searchRange=ownedAndOfficial&tags=ftp-test&"));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff PATCH /arapp-bff/user/profile 200"));
        }

        [Fact]
        public void A_workout_is_created_on_the_portal_a_file_imported_and_saved_and_a_file_with_no_workout_refused_by_a_rider_with_no_zones_of_her_own()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            var files = Path.Combine(AppContext.BaseDirectory, "Jobs", "Rides");

            // Carla's zones are the stand-in's bands at her FTP: the tab's workout tiles draw their graphs, and her import finishes.
            var lines = player.Run(TimeSpan.FromSeconds(150), PlayerRun.LogIn("carla@example.com", "carla-rides-6").Concat(StartUp).Concat(new[]
            {
                "show", "click ButtonCreate", "wait 1", "click ButtonImport", "wait 1", "pick " + Path.Combine(files, "shopping-list.erg"),
                "wait 1", "show", "click ButtonImport", "pick " + Path.Combine(files, "over-unders.zwo"), "wait 1", "show",
                "type TitleField Over-unders 3x4", "click UploadButton", "wait 2", "show", "quit"
            }).ToArray());

            Assert.True(Shown(lines, 0).Any(l => l.EndsWith("\"SWEET SPOT 3X8\"")) && !lines.Any(l => l.Contains("NullReferenceException")), Dump(lines));
            // Create opens the riders' portal's workout editor in the browser, signed in with a one-time code.
            Assert.Contains(lines, l => l.Contains("PLAYER opens URL ") && l.EndsWith("redirect=%2Fworkouts%2Fcreate"));
            Assert.Contains(Shown(lines, 1), l => l.Contains("\"This file holds no workout we can read.\""));
            Assert.Contains(Shown(lines, 2), l => l.Contains("[type] TitleField \"Over-unders\""));
            var saved = Shown(lines, 3);
            // Its page shows the name it was saved with and the route it rides (the official one nearest its 27 minutes).
            Assert.True(saved.Any(l => l.Contains("show DetailContentScreen")) && saved.Any(l => l.Contains("\"OVER-UNDERS 3X4\"")), Dump(lines));
            var start = saved.FindIndex(l => l.EndsWith("[click] Start \"Start\""));
            Assert.True(start > 0 && saved[start + 1].EndsWith("\"Forest Climb\""), Dump(lines));
            var requests = servers.Lines.Where(l => l.Contains("workouts/")).ToList();
            Assert.True(requests.Any(l => l.EndsWith("POST /arapp-bff/workouts/import 400")) && requests.Any(l => l.EndsWith("POST /arapp-bff/workouts/import 200"))
                        && requests.Any(l => l.EndsWith("PUT /arapp-bff/workouts/9001 204")), Dump(requests));
        }

        [Fact]
        public void Start_on_a_workouts_page_starts_it_when_its_challenges_cannot_be_looked_up()
        {
            var dispatched = new List<IAppCommand>();
            var dispatcher = Fake<IAppCommandDispatcher>.Of((name, args) =>
            {
                if (name == nameof(IAppCommandDispatcher.Dispatch)) dispatched.Add((IAppCommand)args[0]);
                return null;
            });
            var challenges = Fake<IChallengeManager>.Of((name, _) => name == nameof(IChallengeManager.GetWorkoutChallengesAsync)
                ? Task.FromException<IReadOnlyList<ChallengeItem>>(new HttpRequestException("No network")) : null);
            using var ioc = new TestIoC(challenges, Fake<IWorkoutManager>.Of());
            // The page's Start hands its command to the app's dispatcher.
            var ui = (UIController)RuntimeHelpers.GetUninitializedObject(typeof(UIController));
            typeof(UIController).GetProperty(nameof(UIController.AppCommandDispatcher))!.SetValue(ui, dispatcher);
            var instance = typeof(UIController).GetProperty(nameof(UIController.Instance))!;
            instance.SetValue(null, ui);
            try
            {
                var page = new WorkoutControlComponent();
                page.Set(new WorkoutButtonsViewModel(new WorkoutButtonsViewModelContractData { Id = 201, RouteId = 102 }), false);

                page.StartButtonClicked().GetAwaiter().GetResult();

                var start = Assert.IsType<StartTrainingCommand>(Assert.Single(dispatched));
                Assert.Equal(201, start.TrainingSettings.WorkoutId);
            }
            finally
            {
                instance.SetValue(null, null);
            }
        }

        [Fact]
        public void In_a_served_workouts_ride_the_interval_bar_shows_the_time_left_in_its_interval()
        {
            using var ioc = new TestIoC();
            // A rider with no zones of her own: the bar is white.
            _ = new FtpZoneInfo(Fake<Sydenor.Backend.User.IUserProfileManager>.Of());
            var bar = UIRect.Create<Sydenor.UI.Workout.Training.WorkoutSegmentProgressBarView>("bar");
            // The stand-in serves its workouts' duration type as 4; an interval of 5 minutes at 200 W.
            var workout = new WorkoutDetail(new ArApp.Bff.Model.Response.WorkoutDetailContractData
            {
                Id = 201, DurationType = (ArApp.Bff.Model.Response.DurationContractType)4, Intervals = new List<ArApp.Bff.Model.Response.WorkoutSegment>()
            }, false);

            bar.PrepareSegment(new WorkoutSegment(new ArApp.Bff.Model.Response.WorkoutSegment { Duration = 300, PrimaryType = ArApp.Bff.Model.Response.SegmentType.Power, PrimaryValue = 200 }),
                workout, 1f, 0, 75, 250);
            bar.PrepareTimer();

            Assert.Contains(bar.GetComponentsInChildren<UILabel>(true), l => l.name == "remainingDuration" && l.Text == "5m 00s");
        }

        [Fact]
        public void A_training_plan_is_filtered_and_joined_a_planned_ride_waits_at_the_start_and_pages_show_the_riders_own_power_and_rides()
        {
            using var servers = AppServersProcess.Start();
            using (var anna = new PlayerRun())
            {
                var lines = Run(anna, "anna", "click Item-2", "wait 2", "click FilterButton-goal", "click FTP",
                    "click ApplyButton", "wait 1", "show", "click FTP BOOSTER", "wait 1", "click Join", "wait 1", "show",
                    // The joined plan's next unit is an FTP test: Ride next first offers the FTP tests, whose button opens their collection.
                    "click RideNext", "wait 2", "show", "click Take the FTP testButton", "wait 2", "show");

                var filtered = Shown(lines, 0);
                Assert.True(filtered.Any(l => l.Contains("\"FTP BOOSTER\"")) && !filtered.Any(l => l.Contains("BASE BUILDER")), Dump(lines));
                Assert.Contains(Shown(lines, 1), l => l.Contains("\"You joined the plan. Its rides are in your calendar.\""));
                Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/training-plans/302/registration 200"));
                var promo = Shown(lines, 2);
                Assert.True(promo.Any(l => l.EndsWith("\"Know your FTP\"")) && promo.Any(l => l.EndsWith("[click] SkipButton")), Dump(lines));
                var tests = Shown(lines, 3);
                Assert.True(tests.Any(l => l.EndsWith("show CollectionScreen")) && tests.Any(l => l.EndsWith("\"FTP TEST 20\"")), Dump(lines));
            }

            using var ben = new PlayerRun();
            // Ben is in his reverse trial: its screen comes first in the start-up queue, then the rides planned for today. The
            // power-control workout's link he started the app with opens after them; then his profile.
            ben.Arguments.Add("com.sydenor://show-power-control-workout");
            var start = Run(ben, "ben", "click closeButton", "wait 2", "show", "click CloseButton", "wait 3", "click continueButton", "wait 3", "show",
                "click BackButton", "wait 1", "click MenuButton", "click ProfileButton", "wait 3", "show");

            var planned = Shown(start, 0);
            Assert.True(planned.Any(l => l.Contains("show PlannedCalendarEntriesScreen")) && planned.Any(l => l.Contains("\"ENDURANCE HOUR\"")), Dump(start));
            // The power-control page starts at 60 % of his FTP (250 W), and his statistics are those of his rides (all time: 17.52 mi).
            Assert.Contains(Shown(start, 1), l => l.EndsWith("\"150 w\""));
            var profile = Shown(start, 2);
            Assert.True(profile.Any(l => l.EndsWith("\"All time\"")) && profile.Any(l => l.EndsWith("\"17.52 mi\"")), Dump(start));
            Assert.DoesNotContain(start, l => l.Contains("Failed to get user statistics"));
        }
    }
}
