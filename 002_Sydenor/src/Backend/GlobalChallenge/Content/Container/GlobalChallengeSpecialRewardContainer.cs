/*
 * Binds a special-reward view model to a caller-supplied address; all storage and lookup logic
 * comes from the generic data-container base it forwards to.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.GlobalChallenge.Model;

namespace Sydenor.Backend.GlobalChallenge.Content.Container
{
    public class GlobalChallengeSpecialRewardContainer : BaseDataContentContainer<GlobalChallengeSpecialRewardViewModel>
    {
        public GlobalChallengeSpecialRewardContainer(IAddressable address, GlobalChallengeSpecialRewardViewModel data) : base(address, data)
        {
        }
    }
}
