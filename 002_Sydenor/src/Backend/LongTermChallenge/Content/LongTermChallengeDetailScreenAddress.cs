/*
 * Addresses the detail screen of one long-term challenge by storing the challenge id under the
 * parameter key "long-term-challenge-id". The static Any address has no parameters.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.LongTermChallenge.Content
{
    public class LongTermChallengeDetailScreenAddress : BaseScreenAddress
    {
        public LongTermChallengeDetailScreenAddress(string challengeId)
            : base(ScreenType.LongTermChallengeDetailScreen, AddressParameters.Builder().Add("long-term-challenge-id", challengeId).Build())
        {
        }

        /// <summary>
        /// Matches any long-term challenge detail screen, whatever its parameters.
        /// </summary>
        public static readonly IScreenAddress Any = new BasicScreenAddress(ScreenType.LongTermChallengeDetailScreen);
    }
}
