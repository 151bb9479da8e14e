/*
 * Holds the rider's career data in memory, seeded from the per-user CareerDao store at
 * construction and replaced by the four back-end reads in RefreshAsync. Each fresh part is put in
 * its field, saved through the dao and announced on the UI thread through the event aggregator, so
 * views react to the messages instead of polling. Level queries flatten the main levels into one
 * ordered sublevel list and find the current place by comparing overall experience with each
 * sublevel threshold. Finished trainings add experience locally through SaveSession and
 * AddExperience, which use the same store-save-publish path as a refreshed summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Histogram;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Career
{
    /// <summary>
    /// Keeps the rider's career: the levels tree, the career summary, the histogram and the
    /// achievements, cached in CareerDao and refreshed from the back end. The current level is the
    /// last sublevel whose experience threshold the overall experience has reached.
    /// </summary>
    public class CareerManager : ICareerStatusProvider, IRefreshable
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly IBffCareerClient careerClient;
        private readonly IOAuthTokenProvider authTokenProvider;
        /// <summary>
        /// The per-user store, keyed by the uid given to the constructor; every refreshed or
        /// changed part is written here.
        /// </summary>
        private readonly CareerDao dao;

        /// <summary>
        /// Never null after construction, because an empty list is used when nothing is stored.
        /// </summary>
        private List<CareerMainLevelData> mainLevels;
        private CareerInfoData careerInfo;
        /// <summary>
        /// The only part that can stay null, until a refresh brings a histogram back; its readers
        /// below all guard against that.
        /// </summary>
        private CareerHistogramData histogram;
        private List<CareerAchievementData> achievements;
        /// <summary>
        /// Set only when all four reads of one RefreshAsync return data; while it is false, every
        /// refresh cycle reads all four again.
        /// </summary>
        private bool loaded;

        public CareerManager(string firebaseUid, IBffAchievementClient achievementClient, IBffCareerClient careerClient,
            IStorageManager storageManager, IOAuthTokenProvider authTokenProvider)
        {
            this.careerClient = careerClient;
            this.authTokenProvider = authTokenProvider;
            dao = new CareerDao(firebaseUid, storageManager);
            // TryReorganize runs before the loads, so they read whatever it leaves in storage.
            dao.TryReorganize();
            mainLevels = dao.LoadCareerLevelsTree() ?? new List<CareerMainLevelData>();
            // A missing stored summary becomes one that carries only the uid, so later code can
            // read careerInfo without a null check.
            careerInfo = dao.LoadCareerInfoData() ?? new CareerInfoData { FirebaseUid = firebaseUid };
            histogram = dao.LoadCareerHistogram();
            achievements = dao.LoadCareerAchievements() ?? new List<CareerAchievementData>();
        }

        /// <summary>
        /// Resolved from the IoC container on every access rather than held in a field.
        /// </summary>
        private static IEventAggregator Messenger => IoC.Get<IEventAggregator>();

        /// <summary>
        /// Loads the levels tree, the career status, the overview and the achievements once a session, on the first
        /// refresh cycle that gets them all; later experience comes in through SaveSession.
        /// </summary>
        public async Task RefreshAsync()
        {
            // Once one cycle has brought back all four parts, later cycles do nothing; after that,
            // experience changes only through SaveSession and AddExperience.
            if (loaded)
            {
                return;
            }

            var requestManager = IoC.Get<IHttpRequestManager>();
            // The four reads run one after another on the same queue, and each part that comes
            // back non-null is stored, saved and published at once, so a later failure doesn't
            // undo it.
            try
            {
                var levelsOp = new CareerLevelsApiGatewayOperation();
                levelsOp.SetAuthHttpOperation(authTokenProvider);
                var levels = await levelsOp.SendAsync(requestManager, QueueId.ServiceRequests);
                // A null reply keeps the cached tree and sends no message.
                if (levels != null)
                {
                    mainLevels = levels;
                    dao.Save(levels);
                    Messenger?.PublishOnUIThread(new CareerLevelsRefreshedMessage(levels));
                }

                var infoOp = new CareerInfoApiGatewayOperation();
                infoOp.SetAuthHttpOperation(authTokenProvider);
                var info = await infoOp.SendAsync(requestManager, QueueId.ServiceRequests);
                if (info != null)
                {
                    // The reply is stamped with the dao's uid before it replaces the summary, so
                    // the saved and published info carries the user id.
                    info.FirebaseUid = dao.FirebaseUid;
                    SetCareerInfo(info);
                }

                var histogramOp = new CareerHistogramApiGatewayOperation();
                histogramOp.SetAuthHttpOperation(authTokenProvider);
                var newHistogram = await histogramOp.SendAsync(requestManager, QueueId.ServiceRequests);
                if (newHistogram != null)
                {
                    histogram = newHistogram;
                    dao.Save(newHistogram);
                    Messenger?.PublishOnUIThread(new CareerHistogramRefreshedMessage(newHistogram));
                }

                var achievementsOp = new CareerAchievementsApiGatewayOperation();
                achievementsOp.SetAuthHttpOperation(authTokenProvider);
                var newAchievements = await achievementsOp.SendAsync(requestManager, QueueId.ServiceRequests);
                if (newAchievements != null)
                {
                    achievements = newAchievements;
                    dao.Save(newAchievements);
                    Messenger?.PublishOnUIThread(new CareerAchievementsRefreshedMessage());
                }

                // If any reply was null, the flag stays false and the next cycle repeats all four
                // reads, including the ones that succeeded.
                loaded = levels != null && info != null && newHistogram != null && newAchievements != null;
            }
            catch (Exception e)
            {
                // An exception stops the remaining reads and leaves loaded false, while parts
                // saved before it stay.
                Log.Error(e, "Career refresh failed; cached data is kept");
            }
        }

        public CareerInfoData GetCareerInfo() => careerInfo;

        public List<CareerMainLevelData> GetMainLevels() => mainLevels;

        /// <summary>
        /// All sublevels in order, main level after main level.
        /// </summary>
        public List<CareerLevelData> GetCareerLevels() => mainLevels.SelectMany(m => m.Sublevels).ToList();

        /// <summary>
        /// Index of the last level whose threshold the experience has reached; -1 below the first.
        /// </summary>
        public static int GetLevelIndexByExperience(IReadOnlyList<CareerLevelData> levels, int experience)
        {
            // Assumes thresholds rise along the list, because the loop stops at the first level
            // above the experience. With thresholds 0, 100 and 250, experience 180 gives 1,
            // experience 250 gives 2 and experience -5 gives -1; an empty list gives -1.
            var index = -1;
            for (var i = 0; i < levels.Count && levels[i].Experience <= experience; i++)
            {
                index = i;
            }

            return index;
        }

        public CareerLevelData GetLevelByIndex(int index)
        {
            var levels = GetCareerLevels();
            // Out-of-range indexes, including the -1 that means below the first threshold, give
            // null instead of throwing.
            return index >= 0 && index < levels.Count ? levels[index] : null;
        }

        public CareerMainLevelData GetMainLevelByIndex(int levelIndex)
        {
            var level = GetLevelByIndex(levelIndex);
            // Contains looks for the sublevel taken from the flattened list, which is built from
            // this same tree.
            return level == null ? null : mainLevels.FirstOrDefault(m => m.Sublevels.Contains(level));
        }

        public CareerLevelData GetCurrentLevel() => GetCurrentLevel(out _);

        public CareerLevelData GetCurrentLevel(out int currentLevelIndex)
        {
            // Uses the in-memory overall experience, so experience added through SaveSession shows
            // up here at once, without a refresh.
            currentLevelIndex = GetLevelIndexByExperience(GetCareerLevels(), careerInfo.ExperienceOverall);
            return GetLevelByIndex(currentLevelIndex);
        }

        public CareerLevelData GetNextLevel() => GetNextLevel(out _);

        public CareerLevelData GetNextLevel(out int nextLevelIndex)
        {
            GetCurrentLevel(out var current);
            // Below the first threshold, current is -1, so the next level is index 0; at the top
            // the index runs past the list, which gives null and -1.
            nextLevelIndex = current + 1;
            var level = GetLevelByIndex(nextLevelIndex);
            if (level == null) nextLevelIndex = -1;
            return level;
        }

        public CareerMainLevelData GetCurrentMainLevel() => GetCurrentMainLevel(out _);

        public CareerMainLevelData GetCurrentMainLevel(out int currentMainLevelIndex)
        {
            GetCurrentLevel(out var current);
            var mainLevel = GetMainLevelByIndex(current);
            // Gives -1 when experience is below the first threshold or the tree is empty.
            currentMainLevelIndex = mainLevel == null ? -1 : mainLevels.IndexOf(mainLevel);
            return mainLevel;
        }

        public CareerLevelViewModel GetLeveViewModelByIndex(int index)
        {
            var level = GetLevelByIndex(index);
            if (level == null) return null;

            var mainLevel = GetMainLevelByIndex(index);
            // A sublevel without its own badge falls back to the main level's badge for the
            // template URLs, while BadgeData below stays the sublevel's own and may be null.
            var template = (level.BadgeData ?? mainLevel?.BadgeData)?.Template;
            // Level is the zero-based index in the flattened sublevel list.
            return new CareerLevelViewModel
            {
                Level = index,
                Title = level.Title,
                Experience = level.Experience,
                BadgeData = level.BadgeData,
                MainLevel = mainLevel,
                TemplateLowResolutionUrl = template?.LowResolutionUrl,
                TemplateHighResolutionUrl = template?.HighResolutionUrl
            };
        }

        public CareerLevelViewModel GetCurrentLevelViewModel()
        {
            GetCurrentLevel(out var index);
            // Below the first threshold the index is -1, so the result is null.
            return GetLeveViewModelByIndex(index);
        }

        /// <summary>
        /// Gives null for experience below the first threshold.
        /// </summary>
        public CareerLevelViewModel GetLevelByExperienceViewModel(int experience) =>
            GetLeveViewModelByIndex(GetLevelIndexByExperience(GetCareerLevels(), experience));

        /// <summary>
        /// At the top level the index passes the end and the result is null; below the first
        /// threshold it is the first level.
        /// </summary>
        public CareerLevelViewModel GetNextLevelByExperienceViewModel(int experience) =>
            GetLeveViewModelByIndex(GetLevelIndexByExperience(GetCareerLevels(), experience) + 1);

        /// <summary>
        /// Null when no histogram is loaded or no entry has that level id; if several entries
        /// match, the first one wins.
        /// </summary>
        public CareerLevelCompletionData GetLevelHistory(string levelId) =>
            histogram?.LevelsHistory?.FirstOrDefault(h => h.LevelId == levelId);

        /// <summary>
        /// Gives 0 until a histogram is loaded.
        /// </summary>
        public int GetCurrentLevelPercentile() => histogram?.Percentile ?? 0;

        public float[] GetCareerLevelsDistribution() => histogram?.LevelsDistribution;

        /// <summary>
        /// Always returns a new list, so callers can change it without touching the cached
        /// achievements.
        /// </summary>
        public List<CareerAchievementData> GetCareerAchievements(Func<CareerAchievementData, bool> filter = null) =>
            filter == null ? achievements.ToList() : achievements.Where(filter).ToList();

        public async Task<List<AchievementCountry>> LoadUserVisitedCountriesAsync()
        {
            try
            {
                // No caching, so each call goes to the back end; a null reply also gives null.
                var codes = await careerClient.GetVisitedCountriesAsync();
                return codes?.Select(c => new AchievementCountry(c, true)).ToList();
            }
            catch (Exception e)
            {
                // A null list makes the dialog show its error overlay.
                Log.Error(e, "Unable to load visited countries");
                return null;
            }
        }

        /// <summary>
        /// Adds the experience of a finished training to the career.
        /// </summary>
        public void SaveSession(CareerTrainingSession session)
        {
            // A null session adds nothing and publishes nothing.
            if (session == null) return;
            AddExperience(session.Experience.RoundExperience());
        }

        public void AddExperience(int experience)
        {
            // A new summary object replaces the old one, with only the uid and the summed
            // experience set; for example, 1200 plus a session of 85 gives 1285.
            SetCareerInfo(new CareerInfoData
            {
                FirebaseUid = careerInfo.FirebaseUid,
                ExperienceOverall = careerInfo.ExperienceOverall + experience
            });
        }

        private void SetCareerInfo(CareerInfoData info)
        {
            careerInfo = info;
            // The field is set before saving and publishing, so a listener that calls
            // GetCareerInfo when the message arrives sees the new value.
            dao.Save(info);
            Messenger?.PublishOnUIThread(new CareerInfoRefreshedMessage(info));
        }

        /// <summary>
        /// Only the stored copy is removed; the in-memory fields and loaded keep their values.
        /// </summary>
        public void ClearCachedData() => dao.RemoveAll();
    }
}
