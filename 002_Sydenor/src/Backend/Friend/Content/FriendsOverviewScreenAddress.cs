/*
 * Fixed screen address for the friends overview, built with empty parameters so it needs no input.
 */
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.Friend.Content
{
    public class FriendsOverviewScreenAddress : BaseScreenAddress
    {
        public FriendsOverviewScreenAddress()
            : base(ScreenType.FriendsOverviewScreen, AddressParameters.Empty) { }
    }
}
