/*
 * Checks that CareerManager derives the current level and main level from stored experience, that
 * a CareerTrainingSession publishes level changes as thresholds are passed, and that saving the
 * session adds its experience to the stored career. Levels and experience are first written
 * through CareerDao into a temporary folder, then the manager reads them. A fake event aggregator
 * collects each message published on the UI thread so that only the level change messages can be
 * picked out. The folder is deleted in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Storage;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Backend.Goals
{
    public class CareerLevelTests
    {
        /// <summary>
        /// Builds a sublevel whose Id and Title carry the number i and whose Experience is the
        /// threshold at which the level starts.
        /// </summary>
        private static CareerLevelData Level(int i, int experience) => new CareerLevelData { Id = "level-" + i, Title = "Level " + i, Experience = experience };

        [Fact]
        public void The_level_follows_the_experience_and_a_ride_levels_up_at_each_threshold_it_passes()
        {
            var folder = Path.Combine(Path.GetTempPath(), "sydenor-career-" + Guid.NewGuid().ToString("N"));
            var storage = new StorageManager(null, folder);
            var published = new List<object>();
            // The fake answers every call with null and records only the first argument of
            // PublishOnUIThread.
            using var ioc = new TestIoC(Fake<IEventAggregator>.Of((name, args) =>
            {
                if (name == nameof(IEventAggregator.PublishOnUIThread)) published.Add(args[0]);
                return null;
            }));
            try
            {
                // Two main levels of three (thresholds 0, 500, 1200 and 2000, 3000, 4500), and 1150 experience, as stored.
                var dao = new CareerDao("rider-anna", storage);
                dao.Save(new List<CareerMainLevelData>
                {
                    new CareerMainLevelData { Id = "rookie", Sublevels = { Level(1, 0), Level(2, 500), Level(3, 1200) } },
                    new CareerMainLevelData { Id = "rider", Sublevels = { Level(4, 2000), Level(5, 3000), Level(6, 4500) } }
                });
                dao.Save(new CareerInfoData { ExperienceOverall = 1150 });
                // The manager loads what the DAO saved above, so both saves must come before it is
                // built.
                var career = new CareerManager("rider-anna", null, null, storage, null);

                // 1150 lies between 500 and 1200, so the current level is level-2 at flattened
                // index 1 and the next one is level-3.
                Assert.Equal("level-2", career.GetCurrentLevel(out var index).Id);
                Assert.Equal(1, index);
                Assert.Equal("level-3", career.GetNextLevel().Id);
                Assert.Equal("rookie", career.GetCurrentMainLevel(out var mainIndex).Id);
                Assert.Equal(0, mainIndex);

                var session = new CareerTrainingSession(career);
                session.Start(Guid.NewGuid());
                session.AddPedallingExperience(30);
                // 1150 + 30 = 1180 is still below 1200, so no change is published yet.
                Assert.Empty(published.OfType<CareerLevelChangedMessage>());

                // 1280 passes 1200; then 3280 passes 2000 and 3000: one change a time, from the level reached before.
                session.AddPedallingExperience(100);
                session.AddAchievementExperience(2000);
                var changes = published.OfType<CareerLevelChangedMessage>().Select(m => m.LevelChangeInfo).ToList();
                // Index 4 is level-5 (threshold 3000), so the jump over two thresholds is one
                // message, and its main level is now rider.
                Assert.Equal(new[] { (1, 2), (2, 4) }, changes.Select(c => (c.PreviousLevelIndex, c.NewLevelIndex)));
                Assert.Equal("rider", changes[1].CurrentMainLevel.Id);

                // The ride's experience goes into the career when it is saved; the level follows.
                career.SaveSession(session);
                // The ride earned 30 + 100 + 2000 = 2130, and saving adds it to the stored 1150,
                // giving 3280.
                Assert.Equal(3280, career.GetCareerInfo().ExperienceOverall);
                Assert.Equal("level-5", career.GetCurrentLevel().Id);
                // A new CareerDao reading the same folder shows the total was written to storage
                // and not only held in memory.
                Assert.Equal(3280, new CareerDao("rider-anna", storage).LoadCareerInfoData().ExperienceOverall);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
