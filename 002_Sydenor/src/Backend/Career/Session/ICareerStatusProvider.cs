using System;
using System.Collections.Generic;
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Session
{
    /// <summary>
    /// Simple interface for CareerManager designed to work on a client.
    /// Should not use asynchronous operations as the client do not use them.
    /// Provides methods to get career info and current/next level.
    /// </summary>
    public interface ICareerStatusProvider
    {
        /// <summary>
        /// Synchronous on purpose, because the client does not call these asynchronously.
        /// </summary>
        CareerInfoData GetCareerInfo();
        /// <summary>
        /// The out index gives the level's position next to its data.
        /// </summary>
        CareerLevelData GetCurrentLevel(out int currentLevelIndex);
        CareerLevelData GetNextLevel(out int nextLevelIndex);
        /// <summary>
        /// A null filter returns all career achievements.
        /// </summary>
        List<CareerAchievementData> GetCareerAchievements(Func<CareerAchievementData, bool> filter = null);
        /// <summary>
        /// Main levels are a separate list from the levels returned by GetCurrentLevel.
        /// </summary>
        CareerMainLevelData GetCurrentMainLevel(out int currentMainLevelIndex);
    }
}
