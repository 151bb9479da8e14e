/*
 * Pairs a progress view model with a caller-supplied address and adds no behaviour beyond what the
 * shared data-container base does with the two arguments.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.GlobalChallenge.Model;

namespace Sydenor.Backend.GlobalChallenge.Content.Container
{
    public class GlobalChallengeProgressContainer : BaseDataContentContainer<GlobalChallengeProgressViewModel>
    {
        public GlobalChallengeProgressContainer(IAddressable address, GlobalChallengeProgressViewModel data) : base(address, data)
        {
        }
    }
}
