/*
 * Wraps one trial challenge task tile in a tile container. The address component joins the type
 * name, a hyphen and the task ID, so sibling task tiles get distinct addresses.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge.Content.Container
{
    public class TrialChallengeTaskTileContainer : TileContainer<TrialChallengeTaskTileViewModel>
    {
        public TrialChallengeTaskTileContainer(IAddressable parentAddress, TrialChallengeTaskTileViewModel task) : base(
            parentAddress.WithComponent(typeof(TrialChallengeTaskTileContainer) + "-" + task.Data.Id), task)
        {
        }
    }
}
