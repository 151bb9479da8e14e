/*
 * Parameterless address of the global challenge description view; every instance carries empty
 * parameters.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class GlobalChallengeDescriptionScreenAddress : BaseScreenAddress
    {
        public GlobalChallengeDescriptionScreenAddress() : base(ScreenType.GlobalChallengeDescriptionView, AddressParameters.Empty)
        {
            
        }
    }
}
