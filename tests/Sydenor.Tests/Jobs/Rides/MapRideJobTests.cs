using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Rides
{
    /// <summary>
    /// The map of a ride: the tutorial that the user menu offers rides the app's tutorial route, a map route on the server
    /// stand-in, so the ride shows the map's zoom buttons and the menu its keep-north-up toggle; the rider rides it on the
    /// app's own simulator device, picked on the settings' Dev page. Its menu offers the riders list, and its customisation the
    /// nearby-riders widget's settings.
    /// </summary>
    public class MapRideJobTests
    {
        private static List<string> Shown(List<string> lines, int show) =>
            lines.SkipWhile(l => !l.EndsWith("PLAYER > show") || show-- > 0).Skip(1).TakeWhile(l => !l.Contains("PLAYER > ")).ToList();

        [Fact]
        public void The_tutorial_from_the_user_menu_rides_the_map_route_on_the_simulator_its_zoom_moves_the_map_camera_and_keep_north_up_is_saved()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            var lines = player.Run(TimeSpan.FromSeconds(200), send =>
            {
                void After(string screens, params string[] commands)
                {
                    Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER screens: " + screens), TimeSpan.FromSeconds(60)), screens);
                    foreach (var command in commands) send(command);
                }
                foreach (var command in PlayerRun.LogIn("anna@example.com", "anna-rides-1")) send(command);
                After("DashboardContentScreen > AutoscanCheckScreenDesktop", "click CloseButton");
                After("DashboardContentScreen > NewUserTutorialDesktopScreen", "click closeTutorialButton", "wait 1", "click MenuButton");
                After("DashboardContentScreen > UserMenuScreen", "click SettingsButton");
                After("DashboardContentScreen > UserMenuScreen > DashboardSettingsScreen", "click Dev", "click UseSimulatorToggle",
                    "type SimulatorInputField 210", "click BackButton", "wait 1", "click MenuButton", "click TutorialButton");
                After("DashboardContentScreen > UserMenuScreen > RouteTrainingScreen", "wait 2", "show", "click StartButton", "wait 2", "show",
                    "click ZoomInButton", "click ZoomOutButton", "click MenuButton", "show", "click KeepNorth");
                Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER > click KeepNorth"), TimeSpan.FromSeconds(60)));
                servers.WaitForLine(l => l.EndsWith("bff PUT /arapp-bff/user/data-store 204"), TimeSpan.FromSeconds(10));
                // The menu's riders list, and the nearby-riders widget's own settings in the ride screen's customisation.
                foreach (var command in new[] { "click Riders", "show", "click CloseButton", "click Customize", "click NearbyRidersWidget", "show", "click FtpOption" })
                    send(command);
                var ftp = "";
                Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER > click FtpOption") && (ftp = l[..12]) != "", TimeSpan.FromSeconds(90)));
                servers.WaitForLine(l => l.EndsWith("bff PUT /arapp-bff/user/data-store 204") && string.CompareOrdinal(l[..12], ftp) > 0, TimeSpan.FromSeconds(10));
                send("quit");
            });

            // The tutorial route is served as a map route: the ride shows it with the map's zoom buttons.
            Assert.Contains(servers.Lines, l => l.EndsWith("bff GET /arapp-bff/routes/93394 200"));
            var ride = Shown(lines, 1);
            Assert.True(ride.Any(l => l.EndsWith("\"Tutorial Ride\"")) && ride.Any(l => l.EndsWith("[click] ZoomInButton \"+\"")) &&
                        ride.Any(l => l.EndsWith("[click] ZoomOutButton \"-\"")), string.Join(Environment.NewLine, lines));
            // The simulator rides at about the power typed for it (the stand-in trainer gives less).
            var start = Shown(lines, 0);
            var power = int.Parse(start[start.FindIndex(l => l.EndsWith("\"W\"")) - 1].Split('"')[1]);
            Assert.InRange(power, 180, 240);
            // Each zoom moves the map's camera a step nearer the rider or back.
            Assert.Contains(lines, l => l.EndsWith("MapCameraController: Map zoom \"in\": camera 266.7 m above the rider"));
            Assert.Contains(lines, l => l.EndsWith("MapCameraController: Map zoom \"out\": camera 400 m above the rider"));
            // The menu of a map ride offers keep north up, and a click saves it to the user's remote settings.
            Assert.Contains(Shown(lines, 2), l => l.EndsWith("[click] KeepNorth \"Keep north up\""));
            var clicked = lines.First(l => l.EndsWith("PLAYER > click KeepNorth"))[..12];
            Assert.Contains(servers.Lines, l => l.EndsWith("bff PUT /arapp-bff/user/data-store 204") && string.CompareOrdinal(l[..12], clicked) > 0);
            // Riders opens the riders list over the menu, with its search field; its back button returns to the menu.
            Assert.Contains(lines, l => l.EndsWith("PLAYER screens: DashboardContentScreen > UserMenuScreen > RouteTrainingScreen > TrainingMenuScreen > FindRiderScreen"));
            Assert.Contains(Shown(lines, 3), l => l.EndsWith("[type] SearchInput \"\""));
            Assert.Contains(lines.SkipWhile(l => !l.EndsWith("PLAYER > click Riders")).SkipWhile(l => !l.EndsWith("PLAYER > click CloseButton")), l => l.EndsWith("PLAYER screens: DashboardContentScreen > UserMenuScreen > RouteTrainingScreen > TrainingMenuScreen"));
            // The nearby-riders widget's settings preview the widget with sample riders and offer both power units; a pick is saved.
            var nearby = Shown(lines, 4);
            Assert.True(nearby.Any(l => l.EndsWith("PLAYER show NearbyRidersWidgetCustomizeScreen")) && nearby.Count(l => l.EndsWith("\"w/kg\"")) >= 6 &&
                        nearby.Any(l => l.EndsWith("[click] WeightedPowerOption \"W/kg\"")) && nearby.Any(l => l.EndsWith("[click] FtpOption \"% of FTP\"")), string.Join(Environment.NewLine, lines));
            var picked = lines.First(l => l.EndsWith("PLAYER > click FtpOption"))[..12];
            Assert.Contains(servers.Lines, l => l.EndsWith("bff PUT /arapp-bff/user/data-store 204") && string.CompareOrdinal(l[..12], picked) > 0);
        }
    }
}
