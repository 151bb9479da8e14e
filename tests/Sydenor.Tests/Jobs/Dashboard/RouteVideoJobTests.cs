using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Dashboard
{
    public class RouteVideoJobTests
    {
        [Fact]
        public void A_route_video_is_downloaded_in_a_chosen_quality_from_the_cdn_and_deleted_again()
        {
            var run = new DashboardRun("click Item-0", "click Download", "show", "click QualityButton", "wait 1", "show",
                "click BackButton", "click MenuButton", "click DownloadsButton", "show",
                "click StartEdit", "click Item-0", "click FinishEdit", "wait 2", "show");

            // The qualities of the route's video set, each with its name and resolution.
            var qualities = run.Texts(0);
            Assert.True(qualities.IndexOf("FullHD") < qualities.IndexOf("1080p") && qualities.IndexOf("2K") < qualities.IndexOf("1440p"), run.All);
            Assert.Contains(run.Server, l => l.Contains("cdn GET /routes/101/video-1080.mp4 206"));
            // Downloaded: the detail has no download button any more, and the route is in the downloads with its size and quality.
            Assert.DoesNotContain(run.Shows[1], l => l.Contains("[click] Download"));
            Assert.Contains(run.Shows[1], l => l.Contains("[click] Start"));
            var downloads = run.Texts(2);
            Assert.True(downloads.IndexOf("2 KB - FULL HD") < downloads.IndexOf("LAKESIDE LOOP"), run.All);
            // Deleted from the downloads: the file is gone and so is the route, from the open list too (the server's push reloads it).
            Assert.Contains(run.Lines, l => l.Contains("RouteVideoManager: Deleting video for route 101"));
            Assert.Contains(run.Server, l => l.Contains("bff DELETE /arapp-bff/routes/collections/local_Downloaded/routes/101 204"));
            Assert.Contains(run.Shows[3], l => l.EndsWith("PLAYER show CollectionScreen"));
            Assert.DoesNotContain("LAKESIDE LOOP", run.Texts(3));
        }
    }
}
