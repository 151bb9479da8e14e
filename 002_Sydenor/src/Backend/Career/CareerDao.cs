using System;
using System.Collections.Generic;
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Histogram;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Career {
    /// <summary>
    /// Contains json serialization service and career, achievement data, available in the storage.
    /// </summary>
    public class CareerDao : BaseDao {
        public string FirebaseUid { get; }

        /// <summary>
        ///     Local storage career "directory" json-tree key of the user.
        /// </summary>
        private string CareerUserDirectoryKey => StorageManager.CreateUserKey(FirebaseUid, "career");

        /// <summary>
        ///     Local storage career specific user "directory" in json-tree key.
        ///     Returns the string which represents the career summary of a user in the local cache.
        /// </summary>
        private string CareerInfoDataKey => StorageManager.CreateKey(CareerUserDirectoryKey, "career");

        /// <summary>
        ///     Local storage key in json-tree key.
        ///     Returns the string which represents local storage key for the career tree structure,
        /// </summary>
        private static string CareerLevelsTreeKey => StorageManager.CreateKey("career", "levels");

        /// <summary>
        /// Like the levels tree, the histogram key is not scoped to the user, so it is shared by
        /// every user on the device.
        /// </summary>
        private static string CareerHistogramKey => StorageManager.CreateKey("career", "histogram");

        /// <summary>
        ///     Local storage career specific user "directory" in json-tree key.
        ///     Returns the string which represents the achievements data in the local cache.
        /// </summary>
        private string CareerAchievementsDataKey => StorageManager.CreateKey(CareerUserDirectoryKey, "achievements");

        /// <summary>
        /// A null storage manager is passed to the base class as is.
        /// </summary>
        public CareerDao(string firebaseUid, IStorageManager storageManager = null) : base(storageManager) {
            FirebaseUid = firebaseUid;
        }

        #region Levels.CareerMainLevelData

        /// <summary>
        /// Loads career levels tree from storage
        /// </summary>
        public List<CareerMainLevelData> LoadCareerLevelsTree() {
            return storage.LoadJson<List<CareerMainLevelData>>(CareerLevelsTreeKey);
        }

        /// <summary>
        ///     Store career data to local storage.
        /// </summary>
        /// <param name="tree">Career data to be saved.</param>
        /// <exception cref="ArgumentNullException"><paramref name="tree" /> is <c>null</c></exception>
        public void Save(List<CareerMainLevelData> tree) {
            if (tree == null) {
                throw new ArgumentNullException(nameof(tree));
            }

            storage.SaveJson(CareerLevelsTreeKey, tree);
        }
        #endregion

        #region CareerInfo.CareerInfoData

        /// <summary>
        /// Returns null when nothing is stored or the stored uid belongs to another user.
        /// </summary>
        public CareerInfoData LoadCareerInfoData() {
            var careerInfo = storage.LoadJson<CareerInfoData>(CareerInfoDataKey);

            // Firebase uid in storage doesn't match local user id, discard the data.
            if (!CheckFirebaseUid(careerInfo, FirebaseUid, CareerInfoDataKey)) {
                careerInfo = null;
            }

            return careerInfo;
        }

        /// <summary>
        ///     Store career summary data to local storage.
        /// </summary>
        /// <param name="careerInfo">Career summary data to be saved.</param>
        /// <exception cref="ArgumentNullException"><paramref name="careerInfo" /> is <c>null</c></exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="careerInfo" />.<see cref="CareerInfoData.FirebaseUid" />
        ///     doesn't match locally stored firebaseUid
        /// </exception>
        public void Save(CareerInfoData careerInfo) {
            if (careerInfo == null) {
                throw new ArgumentNullException(nameof(careerInfo));
            }

            // An empty uid is filled with this user's id before saving, so the stored record
            // always carries an owner.
            if (string.IsNullOrEmpty(careerInfo.FirebaseUid)) {
                careerInfo.FirebaseUid = FirebaseUid;
            } else if (careerInfo.FirebaseUid != FirebaseUid) {
                throw new ArgumentException("The id " + careerInfo.FirebaseUid + " of careerInfo does not match local user id " + FirebaseUid,
                    nameof(careerInfo));
            }

            storage.SaveJson(CareerInfoDataKey, careerInfo);
        }

        #endregion
        
        #region Histogram.CareerHistogramData

        public void Save(CareerHistogramData histogram)
        {
            if (histogram == null) {
                throw new ArgumentNullException(nameof(histogram));
            }
            
            storage.SaveJson(CareerHistogramKey, histogram);
        }

        public CareerHistogramData LoadCareerHistogram()
        {
            return storage.LoadJson<CareerHistogramData>(CareerHistogramKey);
        }

        #endregion

        #region CareerAchievementData

        public List<CareerAchievementData> LoadCareerAchievements() {
            return storage.LoadJson<List<CareerAchievementData>>(CareerAchievementsDataKey);
        }

        /// <summary>
        ///     Store achievements data to local storage.
        /// </summary>
        /// <param name="achievements">Achievements data to be saved.</param>
        /// <exception cref="ArgumentNullException"><paramref name="achievements" /> is <c>null</c></exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="achievements" />.<see cref="CareerAchievementData.FirebaseUid" />
        ///     doesn't match locally stored firebaseUid
        /// </exception>
        public void Save(List<CareerAchievementData> achievements) {
            if (achievements == null) {
                throw new ArgumentNullException(nameof(achievements));
            }

            // A mismatch on any item throws before anything is written, but items checked before
            // it have already had an empty uid filled in.
            achievements.ForEach((a) => {
                if (string.IsNullOrEmpty(a.FirebaseUid)) {
                    a.FirebaseUid = FirebaseUid;
                } else if (a.FirebaseUid != FirebaseUid) {
                    throw new ArgumentException(
                        "The firebaseUid " + a.FirebaseUid + " of careerInfo does not match local user firebaseUid " + FirebaseUid, nameof(a));
                }
            });

            storage.SaveJson(CareerAchievementsDataKey, achievements);
        }

        #endregion

        /// <summary>
        /// Also deletes the shared levels tree and histogram, not just this user's data.
        /// </summary>
        public override void RemoveAll() {
            storage.Delete(CareerLevelsTreeKey);
            storage.Delete(CareerInfoDataKey);
            storage.Delete(CareerAchievementsDataKey);
            storage.Delete(CareerHistogramKey);
        }
        
        /// <summary>
        /// A record stored for another user is moved aside, as ActivityDao does, so it is not read
        /// again; a record without an owner passes.
        /// </summary>
        private bool CheckFirebaseUid(CareerInfoData data, string firebaseUid, string key) {
            if (data == null || string.IsNullOrEmpty(data.FirebaseUid) || data.FirebaseUid == firebaseUid) {
                return true;
            }

            storage.MoveError(key);
            return false;
        }

        /// <summary>
        /// Migrates career info from the user's career root key to its nested key. Save runs first,
        /// so a uid mismatch throws before the old entry is deleted.
        /// </summary>
        public void TryReorganize() {
            var careerRootKey = StorageManager.CreateUserKey(FirebaseUid, "career");
            var careerInfo = storage.LoadJson<CareerInfoData>(careerRootKey);
            if (careerInfo == null) {
                return;
            }

            // Goes through Save so the uid is filled in or checked, just like a normal save.
            Save(careerInfo);
            storage.Delete(careerRootKey);
        }
    }
}
