using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Dashboard
{
    public class RouteDetailJobTests
    {
        [Fact]
        public void A_route_detail_is_favoured_its_ride_settings_change_a_virtual_partner_is_found_and_added_and_a_pace_partner_edited_by_Carla_whose_friends_page_shows_Anna()
        {
            // Carla: a rider with no zones, avatar setup or friends list of her own in the stand-in's data.
            var run = new DashboardRun(("carla@example.com", "carla-rides-6"), "show", "click Item-1", "show", "click Pine Pass",
                "key Down", "key Right", "key Right", "key Down", "key Down", "key Down", "show", "click Favorite", "wait 1",
                "click Setup", "click CloseButton", "show", "click PlusButton", "show",
                "click ManageButton", "click VirtualPartnersSection/AddButton", "type SearchField be", "show", "type SearchField bente", "wait 2", "show",
                "type SearchField ben", "wait 2", "show",
                "click AddButton#3", "click BackButton", "show",
                "click ManageButton", "wait 1", "click EditButton", "show", "click PlusButton", "click ConfirmButton", "wait 1", "show",
                "click BackButton", "wait 1", "click Backdrop", "wait 1", "click BackButton", "wait 1", "click MenuButton", "click FriendsButton", "wait 2", "show");

            // The dashboard's status bar names the frame and wheels she owns: those of her setup (her gender's default preset).
            Assert.True(run.Texts(0).IndexOf("Road frame") >= 0 && run.Texts(0).IndexOf("Road frame") + 1 == run.Texts(0).IndexOf("Alloy wheels"), run.All);
            var detail = run.Texts(1);
            Assert.True(detail.IndexOf("FOREST CLIMB") < detail.IndexOf("A steady climb through pine forest to a mountain pass."), run.All);
            Assert.Contains("4.0", detail);
            Assert.Contains("(87x)", detail);
            Assert.Contains("AR 2K", detail);
            Assert.Contains("Austria", detail);
            // Its segments' leaderboards: the climb's top three and its board of friends; the sprint's top six, no friends.
            Assert.Equal(new[] { "SEGMENTS", "Pine Pass", "Emma", "Will", "Carla", "Friends", "Carla", "anna", "Dan", "Meadow Sprint", "Will", "Jonas", "Emma", "Mia", "Carla", "Dan" },
                detail.SkipWhile(t => t != "SEGMENTS").Where(t => t.Length > 2 && !t.Contains(':') && t != "Overall"));
            Assert.Contains(run.Lines, l => l.EndsWith("PLAYER opens URL http://127.0.0.1:5006/routes/102/segments/seg-102-pass/leaderboard"));
            // The arrow keys move the highlight from the back button through the status bar to the page's buttons, one below the
            // other in the stand-in's column: the Favorite's tooltip, its title's text.
            Assert.Equal("Add to favourites", run.Texts(2).Last());
            // Favoured: the stand-in takes the route into the favourites, pushes the change, and the open detail reloads.
            Assert.Contains(run.Server, l => l.Contains("bff POST /arapp-bff/routes/collections/") && l.EndsWith("/routes 204"));
            var pushed = run.Server.FindIndex(l => l.Contains("events-hub -> ContentUpdated") && l.Contains("\"route-id\":\"102\""));
            Assert.True(pushed >= 0, run.All);
            Assert.Contains(run.Server.Skip(pushed), l => l.Contains("bff GET /arapp-bff/content?path=RouteDetailScreen&route-id=102 200"));
            // Ride settings (partners, ghost riders, reality level): one ghost rider more.
            var before = run.Texts(3);
            var after = run.Texts(4);
            Assert.Equal(3, before.Count);
            Assert.Equal(int.Parse(before[1]) + 1, int.Parse(after[1]));
            Assert.Equal(new[] { before[0], before[2] }, new[] { after[0], after[2] });
            // Virtual partners, from the riders' rides of the route: her own best (20 min), her friend Anna's (Anna's list holds
            // the friendship); two characters are not enough, a name finds its rider, and "ben" Ben and Bente; Ben is added to the ride.
            var picker = run.Texts(5);
            Assert.True(picker.IndexOf("Carla") < picker.IndexOf("20m") && picker.IndexOf("20m") < picker.IndexOf("Anna") &&
                        picker.IndexOf("Anna") < picker.IndexOf("Type at least 3 characters"), run.All);
            Assert.DoesNotContain("None of your friends can be a partner on this route yet.", picker);
            Assert.Contains("Type at least 3 characters", picker);
            Assert.DoesNotContain(run.Server, l => l.Contains("searchString=be&"));
            Assert.True(run.Texts(6).IndexOf("Bente") > run.Texts(6).IndexOf("Carla") && !run.Texts(6).Contains("Ben"), run.All);
            var found = run.Texts(7);
            Assert.True(found.IndexOf("Ben") > found.IndexOf("Carla") && found.IndexOf("Ben") < found.IndexOf("Bente"), run.All);
            Assert.Contains("3.1 w/kg", found);
            Assert.Contains("Ben", run.Texts(8));
            Assert.DoesNotContain("Bente", run.Texts(8));
            // A pace partner's edit: its pass at 3.8 W/kg with power (of her 58 kg), zone (of her FTP) and time, one step up to 3.9,
            // kept in the list.
            var edit = run.Texts(9);
            Assert.True(edit.IndexOf("Emma") < edit.IndexOf("3.8") && edit.Contains("220 w") && edit.Contains("VO2 max") && edit.Contains("0:20:17"), run.All);
            Assert.Contains("3.9 w/kg", run.Texts(10));
            // Her friends page shows Anna, under the status bar's frame and wheels of her setup.
            var friends = run.Texts(11);
            Assert.True(friends.IndexOf("Anna") >= 0 && friends.IndexOf("Anna") < friends.IndexOf("Road frame") && friends.Contains("Alloy wheels"), run.All);
        }
    }
}
