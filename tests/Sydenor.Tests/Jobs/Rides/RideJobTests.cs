using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training;
using Sydenor.Tests.Support;
using Sydenor.UI.Common.Training;
using UnityEngine.UIElements;
using Xunit;

namespace Sydenor.Tests.Jobs.Rides
{
    /// <summary>
    /// The ride jobs against the server stand-in. Cleo's tutorial ride is the one ride the device licence check lets an unpaid
    /// rider take: on the stand-in trainer, through the in-ride menu, pause and end, to the records, the rating, the summary and
    /// the upload. Any other ride (a workout's) runs up to that check.
    /// </summary>
    public class RideJobTests
    {
        // The lines a show printed, from the command that asked for it up to the next command.
        private static List<string> Shown(List<string> lines, int show) =>
            lines.SkipWhile(l => !l.EndsWith("PLAYER > show") || show-- > 0).Skip(1).TakeWhile(l => !l.Contains("PLAYER > ")).ToList();

        private static string Dump(IEnumerable<string> lines) => string.Join(Environment.NewLine, lines);

        [Fact]
        public void The_tutorial_ride_on_the_trainer_is_paused_ended_rated_and_its_activity_summed_up_and_uploaded()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // Once the activity is stored, the server tells the app it is processed (its id is the upload's); what was PUT is read back.
            var processed = Task.Run(() =>
            {
                var upload = "bff PUT /arapp-bff/uploads/";
                // The activity's upload, not the ride snapshot's (a .jpg).
                bool Activity(string l) => l.Contains(upload) && !l.Contains(".jpg");
                if (!servers.WaitForLine(Activity, TimeSpan.FromSeconds(240))) return null;
                var id = servers.Lines.First(Activity).Split(upload)[1].Split(' ')[0];
                using var client = new HttpClient();
                client.PostAsync("http://127.0.0.1:5012/control/EntityUpdate?user=rider-cleo",
                    new StringContent($"[{{\"name\":\"activity-created\",\"itemId\":\"{id}\",\"firebaseUid\":\"rider-cleo\"}}]", Encoding.UTF8)).Result.EnsureSuccessStatusCode();
                return client.GetStringAsync($"http://127.0.0.1:5004/arapp-bff/uploads/{id}").Result;
            });
            // Back from the menu, the companion app asks for a snapshot of the ride.
            var snapshot = Task.Run(() =>
            {
                if (!player.WaitForLine(l => l.EndsWith("PLAYER > key Escape"), TimeSpan.FromSeconds(150))) return;
                using var client = new HttpClient();
                client.PostAsync("http://127.0.0.1:5011/control/CompAppAction?user=rider-cleo",
                    new StringContent("[\"TakeSnapshot\",\"\"]", Encoding.UTF8)).Result.EnsureSuccessStatusCode();
            });

            var lines = player.Run(TimeSpan.FromSeconds(240), PlayerRun.LogIn("cleo@example.com", "cleo-rides-3").Concat(new[]
            {
                "wait 4", "click acceptButton", "click CloseButton", "wait 2", "click StartRide", "wait 12", "click saveAndCloseButton",
                "wait 5", "click StartButton", "wait 20", "click MenuButton", "show", "key Escape", "wait 15", "click PauseButton", "show",
                "click EndButton", "click LEAVE", "click FinishButton", "wait 3", "show", "click CloseButton", "click Star4", "click CloseButton", "wait 8",
                "show", "click Endurance", "show", "quit"
            }).ToArray());
            processed.Wait();
            snapshot.Wait();

            // The ride: the trainer's power and cadence, the speed they give, the riders list; the menu over it, then the pause.
            var menu = Shown(lines, 0);
            Assert.True(menu.Any(l => l.EndsWith("PLAYER show TrainingMenuScreen")) && menu.Any(l => l.EndsWith("[click] PauseButton \"PAUSE\"")) &&
                        menu.Any(l => l.EndsWith("KM/H\"") && !l.EndsWith("\"0.0 KM/H\"")) && menu.Any(l => l.EndsWith("\"Cleo\"")), Dump(lines));
            // Cleo's 10 km achievement, 75 m short, is completed some 16 s into the ride: its alert (5 s) names it over the menu.
            Assert.Contains(menu, l => l.EndsWith("\"First 10 km\""));
            Assert.Contains(Shown(lines, 1), l => l.EndsWith("[click] EndButton \"END THE RIDE\""));
            Assert.Contains(lines, l => l.Contains("Training will be finished [State: Paused") && l.Contains("Type: Tutorial"));
            // The first ride's records over the summary's rating: its climb and energy, all-time and of 30 days.
            var records = Shown(lines, 2);
            Assert.True(records.Any(l => l.EndsWith("PLAYER show PersonalRecordsScreen")) && records.Any(l => l.EndsWith("\"ALL TIME\"")) &&
                        records.Any(l => l.EndsWith("\"5 kJ\"")), Dump(lines));
            Assert.Contains(lines, l => l.EndsWith("PLAYER screens: DashboardContentScreen > ActivitySummaryScreen > RatingScreen"));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/routes/101/rating 204"));
            // The summary: the route, the ride's power and the upload, which the server's word marks processed.
            var summary = Shown(lines, 3);
            Assert.True(summary.Any(l => l.EndsWith("PLAYER show ActivitySummaryScreen")) && summary.Any(l => l.EndsWith("\"LAKESIDE LOOP\"")) &&
                        summary.Any(l => l.EndsWith("\"149\"")) && summary.Any(l => l.EndsWith("\"Uploaded\"")), Dump(lines));
            // The summary's experience counts the achievement's 100 besides the pedalling's few.
            Assert.Contains(summary, l => System.Text.RegularExpressions.Regex.IsMatch(l, "\"\\+10\\d\"$"));
            // The ride's snapshot, a blank frame uploaded as the session's media, is offered for selection, and so is the picture
            // of the records over the route's thumbnail, with their badges: blank images from the image service, uploaded.
            Assert.True(summary.Any(l => l.EndsWith("\"2 selected\"")) && summary.Any(l => l.EndsWith("[click] SelectSnapshotsButton")), Dump(lines));
            Assert.Contains(servers.Lines, l => l.Contains("images GET /") && l.EndsWith("%2Froutes%2F101%2Fthumbnail.jpg 200"));
            Assert.Contains(servers.Lines, l => l.Contains("images GET /") && l.EndsWith("%2Fpersonal-records%2Fmost-energy.png 200"));
            Assert.Contains(servers.Lines, l => l.Contains("bff PUT /arapp-bff/uploads/") && l.Contains("_personalrecord_") && l.EndsWith(".jpg 200"));
            Assert.DoesNotContain(lines, l => l.Contains("Image loading failed"));
            // The heart rate and cadence the strap and the trainer gave: their averages (not "-") and the time in heart-rate zones.
            var bpm = summary.FindIndex(l => l.EndsWith("\"bpm\""));
            var rpm = summary.FindIndex(l => l.EndsWith("\"rpm\""));
            Assert.True(bpm > 0 && rpm > bpm && int.TryParse(summary[bpm - 1].Split('"')[^2], out _) && int.TryParse(summary[rpm - 1].Split('"')[^2], out _) &&
                        summary.Skip(bpm).Take(rpm - bpm).Any(l => l.EndsWith("%\"") && !l.EndsWith("\"0%\"")), Dump(lines));
            Assert.Contains(servers.Lines, l => l.Contains("bff PUT /arapp-bff/uploads/") && l.EndsWith(" 200"));
            // The pointer on a power zone's column (its name): the zone's tooltip, its range and power.
            var zone = Shown(lines, 4);
            Assert.True(zone.Any(l => l.EndsWith("\"Endurance zone\"")) && zone.Any(l => l.EndsWith("\"(56 - 75% FTP)\"")) &&
                        zone.Any(l => l.EndsWith("\"101 - 135 W\"")), Dump(lines));
            // The uploaded activity holds both series, a reading a second.
            var series = System.Text.Json.JsonDocument.Parse(processed.Result).RootElement.GetProperty("timeseries");
            foreach (var name in new[] { "HeartRate", "Cadence" })
                Assert.True(series.TryGetProperty(name, out var values) && values.GetArrayLength() == series.GetProperty("Power").GetArrayLength() &&
                            values.EnumerateArray().Any(v => v.ValueKind == System.Text.Json.JsonValueKind.Number && v.GetDouble() > 0), series.ToString());
        }

        [Fact]
        public void An_upload_refused_while_the_server_is_down_shows_its_error_and_try_again_uploads_the_stored_activity()
        {
            var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            try
            {
                var lines = player.Run(TimeSpan.FromSeconds(240), send =>
                {
                    foreach (var command in PlayerRun.LogIn("cleo@example.com", "cleo-rides-3").Concat(new[]
                             {
                                 "wait 4", "click acceptButton", "click CloseButton", "wait 2", "click StartRide", "wait 12", "click saveAndCloseButton",
                                 "wait 5", "click StartButton", "wait 20", "click MenuButton", "key Escape", "wait 15", "click PauseButton",
                                 "click EndButton", "click LEAVE"
                             })) send(command);
                    // The server goes away before the ride is finished: the upload is refused, and the summary offers to try again.
                    Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER > click LEAVE"), TimeSpan.FromSeconds(150)));
                    servers.Dispose();
                    servers = null;
                    foreach (var command in new[] { "click FinishButton", "wait 3", "click CloseButton", "click Star4", "click CloseButton", "wait 5", "show" })
                        send(command);
                    Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER > show"), TimeSpan.FromSeconds(60)));
                    servers = AppServersProcess.Start();
                    foreach (var command in new[] { "click ActionButton", "wait 5", "quit" }) send(command);
                });

                Assert.Contains(lines, l => l.Contains("Activity upload failed") && l.Contains("Connection refused"));
                var summary = Shown(lines, 0);
                Assert.True(summary.Any(l => l.EndsWith("\"Upload failed\"")) &&
                            summary.Any(l => l.EndsWith("\"TRY AGAIN\"")), Dump(lines));
                // Try again uploads the activity the app kept on disk, to the server that is back.
                Assert.Contains(servers.Lines, l => l.Contains("bff PUT /arapp-bff/uploads/") && l.EndsWith(" 200"));
            }
            finally
            {
                servers?.Dispose();
            }
        }

        [Fact]
        public void In_the_ride_the_riders_list_shows_the_rider_a_snapshot_reaches_the_renderer_and_the_ride_screen_is_customised_and_saved()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // After the kudos click, the companion app asks for a snapshot.
            var snapshot = Task.Run(() =>
            {
                if (!player.WaitForLine(l => l.EndsWith("PLAYER > click KudosSimpleButtonWidget"), TimeSpan.FromSeconds(150))) return;
                using var client = new HttpClient();
                client.PostAsync("http://127.0.0.1:5011/control/CompAppAction?user=rider-cleo",
                    new StringContent("[\"TakeSnapshot\",\"\"]", Encoding.UTF8)).Result.EnsureSuccessStatusCode();
                // And adds a pace partner (the server's PacePartnerFixedPower is off: it rides a recorded pass).
                client.PostAsync("http://127.0.0.1:5011/control/CompAppAction?user=rider-cleo",
                    new StringContent("[\"PacePartnerAdd\",\"\"]", Encoding.UTF8)).Result.EnsureSuccessStatusCode();
            });

            var lines = player.Run(TimeSpan.FromSeconds(200), PlayerRun.LogIn("cleo@example.com", "cleo-rides-3").Concat(new[]
            {
                "wait 4", "click acceptButton", "click CloseButton", "wait 2", "click StartRide", "wait 12", "click saveAndCloseButton",
                "wait 5", "click StartButton", "wait 18", "click KudosSimpleButtonWidget", "wait 3", "click MenuButton", "click Customize", "click ClimbWidget", "show", "click Pause/Toggle",
                "click DoneButton", "click DoneButton", "click CloseButton", "show", "click MenuButton", "click EditPacePartners", "wait 1", "show", "quit"
            }).ToArray());

            // The customisation screens over a preview of the ride screen: the climb widget's own, with its five settings.
            Assert.Contains(lines, l => l.EndsWith("PLAYER screens: DashboardContentScreen > RouteTrainingScreen > TrainingMenuScreen > RouteTrainingScreen > CustomizationScreen > ClimbWidgetCustomizationScreen"));
            Assert.Equal(5, Shown(lines, 0).Count(l => l.EndsWith("[click] Toggle")));
            // The setting changed is saved to the user's data store at once; the ride goes on with the riders list.
            var toggled = lines.First(l => l.EndsWith("PLAYER > click Pause/Toggle"))[..12];
            Assert.Contains(servers.Lines, l => l.EndsWith("bff PUT /arapp-bff/user/data-store 204") && string.CompareOrdinal(l[..12], toggled) > 0);
            snapshot.Wait();
            // The snapshot is taken (a blank frame) and uploaded as the session's media; a kudos with nobody to send it to sends nothing.
            Assert.Contains(lines, l => l.Contains("ScreenshotMaker: Capturing screenshot"));
            Assert.Contains(servers.Lines, l => l.Contains("bff PUT /arapp-bff/uploads/") && l.Contains("_snapshot_") && l.EndsWith(".jpg 200"));
            Assert.DoesNotContain(servers.Lines, l => l.Contains("kudos", StringComparison.OrdinalIgnoreCase));
            // The riders list counts Cleo and her pace partners: the three of her settings and the one the companion added.
            var ride = Shown(lines, 1);
            Assert.True(ride.Any(l => l.EndsWith("PLAYER show RouteTrainingScreen")) && ride.Any(l => l.EndsWith("\"RIDERS: 5\"")) &&
                        ride.Any(l => l.EndsWith("\"Cleo\"")), Dump(lines));
            // The pause toggled off in the tutorial ride's customisation hides the ride screen's Pause button.
            Assert.DoesNotContain(ride, l => l.Contains("[click] PauseButton"));
            // The pace partner rides its recorded pass: the menu offers the partners' screen only while they ride.
            Assert.Contains(servers.Lines, l => l.EndsWith("cdn GET /pace-partners/101/3.4.txt 200"));
            var partners = Shown(lines, 2);
            Assert.True(partners.Any(l => l.EndsWith("PLAYER show RidePartnerManagementScreen")) && partners.Any(l => l.EndsWith("\"3.4 w/kg\"")), Dump(lines));
        }

        [Fact]
        public void A_workout_started_from_its_detail_runs_up_to_the_device_licence_check()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(150), PlayerRun.LogIn("anna@example.com", "anna-rides-1").Concat(new[]
            {
                "wait 3", "click CloseButton", "wait 1", "click closeTutorialButton", "wait 1", "click WorkoutsButton", "wait 2", "click Item-3",
                "wait 2", "type SearchField sweet", "wait 1", "click SWEET SPOT 3X8", "wait 2", "click Start", "wait 10", "click saveAndCloseButton",
                "wait 1", "show", "click HELP", "click toast/CloseButton", "show", "quit"
            }).ToArray());

            // The workout's detail and its recommended route load; the unpaid rider's device is then refused.
            Assert.Contains(lines, l => l.EndsWith("PLAYER screens: DashboardContentScreen > WorkoutSearchScreen > DetailContentScreen > TrainingLoadingScreen"));
            Assert.Contains(lines, l => l.Contains("Error during training enter [Err: \"SubscriptionDeviceNotAllowed\"]"));
            Assert.Equal("PLAYER screens: DashboardContentScreen > WorkoutSearchScreen > DetailContentScreen",
                lines.Last(l => l.Contains("PLAYER screens: ")).Split(' ', 2)[1]);
            Assert.Contains(servers.Lines, l => l.EndsWith("bff GET /arapp-bff/subscription 200"));
            // Its toast's help opens the signed-in devices page; its close button takes the toast away before its 6 s are up.
            Assert.Contains("[click] (Button) \"HELP\"", Dump(Shown(lines, 0)));
            Assert.Contains(lines.SkipWhile(l => !l.EndsWith("> click HELP")), l => l.Contains("PLAYER opens URL http://127.0.0.1:5006/auth/one-time-login?code=") && l.EndsWith("&redirect=%2Fsettings%2Fdevices"));
            Assert.DoesNotContain(Shown(lines, 1), l => l.EndsWith("PLAYER show toast"));
        }

        [Fact]
        public void A_route_with_two_splits_at_its_end_still_has_a_finish_split()
        {
            var detail = new Sydenor.Backend.Route.Detail.RouteDetail(
                new ArApp.Bff.Model.Response.RouteDetailContractData { Id = 7, DistanceMeters = 1000, SupportedOptions = new(), VideoSet = new() },
                new Sydenor.Backend.Route.Detail.RouteGeometryVideoPointsData());
            var geometry = new[] { new Sydenor.Backend.Route.Model.RouteGeometryPointData { Distance = 0 }, new Sydenor.Backend.Route.Model.RouteGeometryPointData { Distance = 1000 } };
            detail.ToMultiLapRouteDetail(detail, 1, geometry, new List<Sydenor.Backend.Route.Detail.RouteSplitData>
            {
                new() { Name = "Bridge", DistanceMeters = 500 }, new() { Name = "Top", DistanceMeters = 1000 }, new() { Name = "End", DistanceMeters = 1000 },
            });

            var splits = Sydenor.Backend.Route.RouteUtils.InitSplitsFromRoute(detail);

            Assert.Equal(new[] { "Bridge", "End" }, splits.Select(s => s.Name));
            Assert.True(splits.Last().IsFinish);
        }

        [Fact]
        public void The_backup_forced_at_the_finish_line_saves_the_ride_while_a_periodic_backup_is_still_saving()
        {
            InProcessApp.Run(() =>
            {
                // A minute into the ride; the periodic save does not end (a slow disk), the forced one must still start.
                var saves = 0;
                var activities = Fake<IActivityManager>.Of((name, _) => name == nameof(IActivityManager.SaveAsync) && ++saves > 0 ? new TaskCompletionSource().Task : null);
                var training = Fake<ITraining>.Of((name, _) => name switch { "get_Time" or "get_TotalTime" => 60.0, "get_InProgress" => true, _ => null });
                using var ioc = new TestIoC(activities, Fake<ITrainingActivityFactory>.Of());
                var backup = new UnityEngine.GameObject("backup").AddComponent<ActivityBackupController>();
                backup.StartMonitoring(training);

                UnityEngine.Player.RunFrame();
                Assert.Equal(1, saves);
                backup.ForceBackup(training);
                Assert.Equal(2, saves);
            });
        }

        [Fact]
        public void The_summary_of_a_control_ride_that_recorded_no_power_draws_its_workout_graph_on_the_minimum_scale()
        {
            var resources = Environment.GetEnvironmentVariable("SYDENOR_RESOURCES");
            Environment.SetEnvironmentVariable("SYDENOR_RESOURCES", System.IO.Path.Combine(AppContext.BaseDirectory, "player-data", "app", "Resources"));
            try
            {
                using var ioc = new TestIoC();
                var root = UnityEngine.Resources.Load<VisualTreeAsset>("UIToolkit/ActivitySummaryScreen").CloneTree()
                    .Q("WorkoutGraph");
                var graph = new Sydenor.UI.UIToolkit.ActivitySummary.WorkoutGraph(root, _ => { });
                // The summary's stand-in workout for a control ride: no intervals, and no power samples to plot.
                var workout = new Sydenor.Backend.Workout.Model.WorkoutDetail(new ArApp.Bff.Model.Response.WorkoutDetailContractData
                {
                    Id = -1, Name = "Control Workout Dummy Workout", WorkoutType = ArApp.Bff.Model.Response.WorkoutType.STANDARD, Duration = -1,
                    Intervals = new List<ArApp.Bff.Model.Response.WorkoutSegment>()
                }, false);

                graph.Set(workout, new Sydenor.Backend.Workout.Model.WorkoutRunEffortData(new List<double>(), new List<double>()), null, 75, 250);

                Assert.Equal(Sydenor.Backend.Utils.Units.FormatPower(200d), root.Q("WorkoutPlot").Q("VerticalRuler").Q<Label>("TopLabel").text);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SYDENOR_RESOURCES", resources);
            }
        }

        // A view from the player's data (the app's art is not part of the project).
        private static VisualElement View(string name)
        {
            var resources = Environment.GetEnvironmentVariable("SYDENOR_RESOURCES");
            Environment.SetEnvironmentVariable("SYDENOR_RESOURCES", System.IO.Path.Combine(AppContext.BaseDirectory, "player-data", "app", "Resources"));
            try
            {
                return UnityEngine.Resources.Load<VisualTreeAsset>("UIToolkit/" + name).CloneTree();
            }
            finally
            {
                Environment.SetEnvironmentVariable("SYDENOR_RESOURCES", resources);
            }
        }

        [Fact]
        public void A_level_up_whose_badge_image_does_not_load_gives_no_snapshot_and_closes_its_composer()
        {
            var composer = new UnityEngine.GameObject("LevelUp").AddComponent<Sydenor.UI.UIToolkit.Composers.LevelUpComposer>();
            var fields = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(Sydenor.UI.UIToolkit.Composers.LevelUpComposer).GetField("background", fields)!.SetValue(composer, new VisualElement());
            typeof(Sydenor.UI.UIToolkit.Composers.LevelUpComposer).GetField("levelBadge", fields)!.SetValue(composer, new Sydenor.UI.UIToolkit.Common.Elements.Career.LevelBadge());
            var closed = false;
            composer.CloseAction = () => closed = true;

            // Nothing serves the badge image.
            var image = composer.CreateImage(new UnityEngine.Texture2D(1, 1),
                new Sydenor.Backend.Career.Model.CareerLevelViewModel { Level = 1, TemplateHighResolutionUrl = "http://127.0.0.1:9/badges/level-2.png" });

            Assert.True(image.Wait(TimeSpan.FromSeconds(10)));
            Assert.Null(image.Result);
            Assert.True(closed);
        }

        [Fact]
        public void In_a_classic_ride_one_click_on_the_in_ride_reality_level_minus_button_lowers_the_level_one_step()
        {
            using var ioc = new TestIoC(Fake<Sydenor.UI.Sys.RemoteAnalytics.IUiAnalyticsManager>.Of());
            var remote = new Sydenor.Backend.User.Settings.UserSettingsDataRemote { RealityLevel = 1f };
            var local = new Sydenor.Backend.User.Settings.UserSettingsDataLocal();
            var settings = Fake<Sydenor.Backend.User.IUserSettingsManager>.Of((name, args) =>
            {
                switch (name)
                {
                    case "GetRemoteSettings": return remote;
                    case "GetLocalSettings": return local;
                    case "SaveRemoteSettingsIf": ((Func<Sydenor.Backend.User.Settings.UserSettingsDataRemote, bool>)args[0])(remote); return null;
                    default: return null;
                }
            });
            var controller = new Sydenor.UI.UIToolkit.Settings.SettingsController(null, settings, null, null, null, null, null, null,
                Fake<ArApp.Bff.Client.IBffMiscClient>.Of(), null);
            var root = View("SettingsPanel").Q("RideSection");
            var section = new Sydenor.UI.UIToolkit.Settings.RideSection(root);
            section.Init(controller);
            section.Set(Sydenor.Backend.Training.Settings.TrainingScreenSettings.CreateTraining(null, null, null, null, null, null, null, null, null, null,
                Guid.NewGuid(), null), false);

            root.Q("AdjustButtons").Q<Button>("MinusButton").SendEvent(NavigationSubmitEvent.GetPooled());

            Assert.Equal(0.75f, remote.RealityLevel);
            Assert.Equal("75%", root.Q("RealityLevel").Q<Label>("Value").text);
        }

        [Fact]
        public void The_braking_widget_stays_shown_when_its_background_ends_the_transition_to_the_braking_style()
        {
            using var ioc = new TestIoC();
            var root = View("TrainingBrakingWidget");
            var widget = new Sydenor.UI.UIToolkit.Training.Braking.BrakingWidget(root);
            var shown = new List<bool>();
            widget.OnDisplayChanged = shown.Add;
            var background = root.Q("Background");

            // Braking: the background is not hidden and turns red; its transition ends.
            background.RemoveFromClassList("hidden");
            background.AddToClassList("red");
            background.SendEvent(TransitionEndEvent.GetPooled());
            Assert.Empty(shown);

            // Braking over: the background fades out to hidden, and the widget goes off display then.
            background.AddToClassList("hidden");
            background.SendEvent(TransitionEndEvent.GetPooled());
            Assert.Equal(new[] { false }, shown);
        }

        [Fact]
        public void In_a_workout_ride_the_effort_marker_reaches_the_top_of_its_gauge_at_120_percent_of_the_target_and_the_bottom_at_80()
        {
            var gauge = UIRect.Create<Sydenor.UI.Workout.Training.EffortView>("effort");
            var marker = (UIRect)typeof(Sydenor.UI.Workout.Training.EffortView)
                .GetField("effortLabel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(gauge);
            // A gauge not shown moves its marker at once rather than over 1.5 s. The bar is 320 px high.
            gauge.gameObject.SetActive(false);

            gauge.UpdateEffort(200, 240);
            Assert.Equal(0f, marker.Position.y, 3);
            gauge.UpdateEffort(200, 160);
            Assert.Equal(320f, marker.Position.y, 3);
        }

        [Fact]
        public void In_a_workout_ride_speed_reported_before_power_leaves_one_separator_between_the_values()
        {
            using var ioc = new TestIoC();
            var values = UIRect.Create<Sydenor.UI.Workout.Training.MainTrainingValuesView>("values");

            values.UpdateValue(Sydenor.UI.Device.UiSydenorAttribute.Speed, 8.5, UnitSystem.Metric);
            values.UpdateValue(Sydenor.UI.Device.UiSydenorAttribute.Power, 200, UnitSystem.Metric);

            Assert.Single(values.GetComponentsInChildren<UnityEngine.Transform>(true), t => t.name == "separator");
        }
    }
}
