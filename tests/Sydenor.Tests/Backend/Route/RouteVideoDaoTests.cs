/*
 * Saves two route video infos through one DAO. It then plants a folder that belongs to no route,
 * and a route folder holding another route's info. Everything is loaded through a fresh DAO over
 * the same folder, as after a restart. Only the two real downloads must come back, the copied info
 * must be gone from the wrong folder, and deleting a route removes its folder. Each run uses its
 * own temp folder, which is removed in finally.
 */
using System;
using System.IO;
using System.Linq;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Storage;
using Xunit;

namespace Sydenor.Tests.Backend.Route
{
    public class RouteVideoDaoTests
    {
        [Fact]
        public void Downloaded_videos_are_found_again_by_their_route_folders_and_a_misfiled_info_is_put_aside()
        {
            var folder = Path.Combine(Path.GetTempPath(), "sydenor-videos-" + Guid.NewGuid().ToString("N"));
            try
            {
                var dao = new RouteVideoDao(new StorageManager(null, folder));
                dao.Save(new RouteVideoInfo { RouteId = 101, Name = "Lakeside Loop", Quality = 1080, Size = 1984 });
                dao.Save(new RouteVideoInfo { RouteId = 103, Name = "Harbour Sprint", Quality = 1440, Size = 3968 });
                // Not a route's folder, and a route folder whose info names another route.
                Directory.CreateDirectory(Path.Combine(dao.GetVideosDir(), "thumbnails"));
                var misfiled = Path.Combine(dao.GetVideoDir(102));
                Directory.CreateDirectory(misfiled);
                // Single also asserts that a saved route folder holds exactly one file, which is
                // then copied into route 102's folder as its info.
                File.Copy(Directory.GetFiles(dao.GetVideoDir(101)).Single(), Path.Combine(misfiled, "info.json"));

                // After a restart: the two downloads, each with what was saved.
                var found = new RouteVideoDao(new StorageManager(null, folder)).LoadAll().OrderBy(v => v.RouteId).ToList();
                Assert.Equal(new[] { 101, 103 }, found.Select(v => v.RouteId));
                Assert.Equal(new[] { 1080, 1440 }, found.Select(v => v.Quality));
                // The info naming route 101 inside route 102's folder is taken out of that folder
                // by LoadAll instead of being loaded as a third video.
                Assert.False(File.Exists(Path.Combine(misfiled, "info.json")));

                dao.Delete(101);
                // The first DAO sees the changes left by the second DAO's load, because both work
                // on the same folder.
                Assert.Equal(new[] { 103 }, dao.LoadAll().Select(v => v.RouteId));
                Assert.False(Directory.Exists(dao.GetVideoDir(101)));
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
