/*
 * Cache categories a debug bar can target, from routes and workouts through career to avatar data
 * and assets.
 */
namespace Sydenor.UI.Sys.Debug.DebugBar.Cache
{
    public enum DebugBarCacheType
    {
        Routes,
        Workouts,
        Challenges,
        Activities,
        AR,
        User,
        Career,
        AvatarPartsMetadata,
        AvatarUserData,
        AvatarAssets
    }
}
