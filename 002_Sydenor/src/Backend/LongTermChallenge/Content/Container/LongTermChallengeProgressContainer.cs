/*
 * Content container that pairs a long-term challenge view model with its address; it adds nothing
 * to the base class, so only its type sets it apart.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.LongTermChallenge.Model;

namespace Sydenor.Backend.LongTermChallenge.Content.Container
{
    public class LongTermChallengeProgressContainer : BaseDataContentContainer<LongTermChallengeViewModel>
    {
        public LongTermChallengeProgressContainer(IAddressable address, LongTermChallengeViewModel data) : base(address, data)
        {
        }
    }
}
