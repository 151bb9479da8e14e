using System.Collections.Generic;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Challenge.Cache {
    /// <summary>
    ///     Allow access to challenge data from the local storage.
    /// </summary>
    public class ChallengeDao : BaseDao {
        private readonly string firebaseUid;

        public ChallengeDao(string firebaseUid) : base(null) {
            this.firebaseUid = firebaseUid;
        }

        /// <summary>
        ///     Load challenges summaries from local storage.
        /// </summary>
        public List<ChallengeData> LoadChallenges() {
            // A missing or empty key yields an empty list rather than null, so callers can iterate
            // without a null check.
            return storage.LoadJson<List<ChallengeData>>(GetChallengesKey())
                   ?? new List<ChallengeData>();
        }

        /// <summary>
        ///     Save challenge summaries to the local storage.
        /// </summary>
        public void SaveChallenges(IList<ChallengeData> challenges) {
            storage.SaveJson(GetChallengesKey(), challenges);
        }

        /// <summary>
        /// Only this user's challenge list is deleted; other users' keys stay in storage.
        /// </summary>
        public override void RemoveAll() {
            storage.Delete(GetChallengesKey());
        }

        private string GetChallengesKey() {
            // The key is scoped to the user id, so each signed-in rider keeps a separate challenge
            // list.
            return StorageManager.CreateUserKey(firebaseUid, "challenges");
        }
    }
}
