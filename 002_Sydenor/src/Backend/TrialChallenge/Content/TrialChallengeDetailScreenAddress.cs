/*
 * Screen address for the trial challenge detail screen, built from its screen type with empty
 * address parameters.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.TrialChallenge.Content
{
    public class TrialChallengeDetailScreenAddress: BaseScreenAddress
    {
        public TrialChallengeDetailScreenAddress() : base(ScreenType.TrialChallengeDetailScreen, AddressParameters.Empty)
        {
        }
    }
}
