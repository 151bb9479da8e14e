/*
 * Slug and type constants for workout collections: the favourite slug is derived per user from the
 * user id through ContentCollectionUtils, while the created-workouts slug is the fixed value
 * "created".
 */
using Sydenor.Backend.ContentProvider.Collection;
using PeldaRia.Utils;

namespace Sydenor.Backend.Workout.WorkoutCollection
{
    public static class WorkoutCollectionUtils
    {
        public const string TrainingPeaksCollectionType = "training-peaks";
        public const string FtpTestCollectionSlug = "ftp-test";

        public static string GetFavouriteCollectionSlug(string firebaseUid)
        {
            return ContentCollectionUtils.GetCollectionSlug(firebaseUid, "favourite");
        }

        public static string GetCreatedCollectionSlug()
        {
            return "created";
        }
    }
}
