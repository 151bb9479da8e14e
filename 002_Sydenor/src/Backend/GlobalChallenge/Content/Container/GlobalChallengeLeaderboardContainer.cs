/*
 * Wraps a leaderboard view model together with its content address, so the content provider layer
 * can hand it out like any other data container.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.GlobalChallenge.Model;

namespace Sydenor.Backend.GlobalChallenge.Content.Container
{
    public class GlobalChallengeLeaderboardContainer : BaseDataContentContainer<GlobalChallengeLeaderboardViewModel>
    {
        public GlobalChallengeLeaderboardContainer(IAddressable address, GlobalChallengeLeaderboardViewModel data) : base(address, data)
        {
        }
    }
}
