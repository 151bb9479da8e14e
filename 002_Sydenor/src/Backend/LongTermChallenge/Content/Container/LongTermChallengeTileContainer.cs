/*
 * Tile container whose address adds a component made of the type's full name, a dash and the
 * challenge id, so each challenge's tile has its own address. Neither the model nor its Data may
 * be null.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.LongTermChallenge.Model;

namespace Sydenor.Backend.LongTermChallenge.Content.Container
{
    public class LongTermChallengeTileContainer : TileContainer<LongTermChallengeViewModel>
    {
        public LongTermChallengeTileContainer(IAddressable parentAddress, LongTermChallengeViewModel model)
            : base(parentAddress.WithComponent($"{typeof(LongTermChallengeTileContainer)}-{model.Data.Id}"), model)
        {
        }
    }
}
