/*
 * Content container that wraps a long-term challenge view model at the given address; it adds
 * nothing to the base class, so only its type sets it apart.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.LongTermChallenge.Model;

namespace Sydenor.Backend.LongTermChallenge.Content.Container
{
    public class LongTermChallengeMapContainer : BaseDataContentContainer<LongTermChallengeViewModel>
    {
        public LongTermChallengeMapContainer(IAddressable address, LongTermChallengeViewModel data) : base(address, data)
        {
        }
    }
}
