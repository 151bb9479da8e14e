/*
 * Addresses the free workout detail screen; every instance carries empty parameters.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class FreeWorkoutDetailScreenAddress : BaseScreenAddress
    {
        public FreeWorkoutDetailScreenAddress() : base(ScreenType.FreeWorkoutDetailScreen, AddressParameters.Empty) { }
    }
}
