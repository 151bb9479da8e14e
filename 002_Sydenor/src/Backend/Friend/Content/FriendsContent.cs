/*
 * Identifier strings for the friends screen containers; each value equals its constant's name.
 */
namespace Sydenor.Backend.Friend.Content
{
    public static class FriendsContent

    {
        #region containers

        public const string OnlineFriendsGridContainerId = "OnlineFriendsGridContainerId";
        public const string OfflineFriendsGridContainerId = "OfflineFriendsGridContainerId";
        public const string NoFriendsContainerId = "NoFriendsContainerId";

        #endregion
    }
}
