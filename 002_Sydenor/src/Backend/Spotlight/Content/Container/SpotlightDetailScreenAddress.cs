/*
 * Address of the spotlight detail screen, built with empty parameters. Any is a shared
 * BasicScreenAddress that carries only the screen type.
 */
using Sydenor.Backend.ContentProvider;

#nullable enable

namespace Sydenor.Backend.Spotlight.Content.Container
{
    public class SpotlightDetailScreenAddress : BaseScreenAddress
    {
        public SpotlightDetailScreenAddress() : base(
            ScreenType.SpotlightDetailScreen,
            AddressParameters.Builder().Build())
        {
        }

        public static readonly IScreenAddress Any = new BasicScreenAddress(ScreenType.SpotlightDetailScreen);
    }
}
