/*
 * Content container for workout upload that has an address but passes null as its data to the base
 * container.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.Content.Container
{
    public class WorkoutUploadContainer : BaseDataContentContainer<IContentData>
    {
        public WorkoutUploadContainer(IAddressable address) : base(address, null)
        {
        }
    }
}
