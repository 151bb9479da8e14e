/*
 * Navigates to a screen named by a generic address carried in the deep link. The address's first
 * component is parsed as a ScreenType, and the whole address is handed to a BasicScreenAddress
 * with that type.
 */
using System;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Deeplink;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class GoToAddressResolver : DeepLinkMessageResolverBase<GoToAddressDeeplinkMessage>
    {
        protected override void Resolve(GoToAddressDeeplinkMessage message)
        {
            // A null message or address is dropped silently, while malformed addresses reach the
            // throwing checks below.
            if (message?.Address == null)
            {
                return;
            }

            Screens.NavigateTo(ResolveScreenAddress(message.Address));
        }

        private static IScreenAddress ResolveScreenAddress(IAddressable address)
        {
            if (address is null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // Only absolute addresses can be opened, because the root component is read as the
            // screen to start from.
            if (address.Type == AddressType.RelativeAddress)
            {
                throw new InvalidOperationException($"Cannot open relative address: {address}");
            }

            // FirstOrDefault gives null for an address with no components, which the next check
            // rejects along with an empty root.
            var addressRoot = address.Components.FirstOrDefault();

            if (string.IsNullOrEmpty(addressRoot))
            {
                throw new ArgumentException($"Invalid address: {address}", nameof(address));
            }

            // The parse ignores case, so a root of "career" or "CAREER" both select
            // ScreenType.Career. An unknown root throws instead of guessing a screen.
            if (!Enum.TryParse(addressRoot, true, out ScreenType screenType))
            {
                throw new ArgumentException($"Cannot resolve screen type from address root: {addressRoot}", nameof(address));
            }
            
            return new BasicScreenAddress(address, screenType);
        }
    }
}
