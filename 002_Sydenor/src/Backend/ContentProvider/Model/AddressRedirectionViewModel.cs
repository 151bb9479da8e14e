/*
 * Tile view model that points to another screen address, with analytics tagged "address-redirect"
 * and the target's path.
 */
using Sydenor.Backend.AnalyticsNew.Common;
using PeldaRia.Analytics;

namespace Sydenor.Backend.ContentProvider.Model
{
    public sealed class AddressRedirectionViewModel : BaseTileViewModel
    {
        public IScreenAddress TargetAddress { get; }

        /// <summary>
        /// Wraps a plain addressable in a BasicScreenAddress and delegates to the screen-address
        /// constructor.
        /// </summary>
        public AddressRedirectionViewModel(IAddressable targetAddress, string captionTag = null) : this(new BasicScreenAddress(targetAddress), captionTag)
        {
        }

        /// <summary>
        /// The recommendation id is always empty, and a null target throws when its Path is read.
        /// </summary>
        public AddressRedirectionViewModel(IScreenAddress targetAddress, string captionTag = null) : base(string.Empty, captionTag)
        {
            TargetAddress = targetAddress;
            Analytics = new TileAddressableAnalyticsData("address-redirect", targetAddress.Path);
        }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
