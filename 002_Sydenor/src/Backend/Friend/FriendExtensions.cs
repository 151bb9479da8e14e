/*
 * Maps a friend's online state to localized display texts by looking up I18n keys.
 */
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Translation;

namespace Sydenor.Backend.Friend
{
    public static class FriendExtensions
    {
        /// <summary>
        /// InWorkout shares the Online text. Unknown and any value not listed fall back to the
        /// Offline text.
        /// </summary>
        public static string GetOnlineStateText(this FriendOnlineState onlineState)
        {
            return onlineState switch
            {
                FriendOnlineState.Online => I18n.Get("FriendOnlineStateOnline"),
                FriendOnlineState.InWorkout => I18n.Get("FriendOnlineStateOnline"),
                FriendOnlineState.Offline => I18n.Get("FriendOnlineStateOffline"),
                FriendOnlineState.InTraining => I18n.Get("FriendOnlineStateInTraining"),
                FriendOnlineState.InEvent => I18n.Get("FriendOnlineStateInEvent"),
                _ => I18n.Get("FriendOnlineStateOffline")
            };
        }

        /// <summary>
        /// Only InTraining and InEvent produce a button caption, "ride now" or "watch"
        /// respectively. Every other state, including unlisted ones, returns an empty string.
        /// </summary>
        public static string GetActionButtonText(this FriendOnlineState onlineState)
        {
            return onlineState switch
            {
                FriendOnlineState.Offline => string.Empty,
                FriendOnlineState.Online => string.Empty,
                FriendOnlineState.InWorkout => string.Empty,
                FriendOnlineState.InTraining => I18n.Get("FriendDetailOverlayRideNowButton"),
                FriendOnlineState.InEvent => I18n.Get("FriendDetailOverlayWatchButton"),
                _ => string.Empty
            };
        }
    }
}
