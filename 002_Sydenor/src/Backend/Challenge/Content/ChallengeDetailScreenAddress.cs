/*
 * Addresses the challenge detail screen for one challenge id, storing that id both as a property
 * and as an address parameter.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.Challenge.Content
{
    public class ChallengeDetailScreenAddress : BaseScreenAddress
    {
        /// <summary>
        /// The id goes into the address parameters under "challenge-id", which the base address
        /// carries.
        /// </summary>
        public ChallengeDetailScreenAddress(string challengeId) : base(ScreenType.ChallengeDetailScreen,
            AddressParameters.Builder()
                .Add(ChallengeIdParamName, challengeId)
                .Build())
        {
            this.ChallengeId = challengeId;
        }

        public const string ChallengeIdParamName = "challenge-id";

        /// <summary>
        /// Address of the detail screen type with no parameters, for matching any challenge detail
        /// screen.
        /// </summary>
        public static readonly BaseScreenAddress Any = new BasicScreenAddress(ScreenType.ChallengeDetailScreen);

        public string ChallengeId { get; }
    }
}
