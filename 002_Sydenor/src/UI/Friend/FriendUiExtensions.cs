/*
 * Maps a friend's online state to a text colour: the four active states (online, in event, in
 * training, in workout) give the positive colour, while offline and any other value fall back to
 * the warning colour.
 */
using Sydenor.Backend.Friend.Model;
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Friend
{
    public static class FriendUiExtensions
    {
        public static Color GetOnlineStateColor(this FriendOnlineState onlineState)
        {
            switch (onlineState)
            {
                case FriendOnlineState.Offline:
                    return Colors.Design3.Text.Warning;
                case FriendOnlineState.Online:
                case FriendOnlineState.InEvent:
                case FriendOnlineState.InTraining:
                case FriendOnlineState.InWorkout:
                    return Colors.Design3.Text.Positive;
                default:
                    return Colors.Design3.Text.Warning;
            }
        }
    }
}
