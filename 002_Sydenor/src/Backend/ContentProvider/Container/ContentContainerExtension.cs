/*
 * List helpers: AddShowMore caps a container list and appends a show-more tile that redirects to a
 * lane detail screen, and ExtractAddress wraps a contract container's address.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.Container
{
    public static class ContentContainerExtension
    {
        public static void AddShowMore(this List<IContentContainer> result, IAddressable address,
            AddressParameters.AddressParametersBuilder paramBuilder = null, IScreenAddress targetAddress = null,
            int threshold = 10)
        {
            // A null list or one shorter than the threshold (default 10) is left untouched and
            // gets no tile.
            if (result == null || result.Count < threshold)
                return;

            if (targetAddress == null)
            {
                // The default target takes the last address component as the lane id; Linq's Last
                // throws if Components is empty.
                var laneId = address.Components.Last();
                targetAddress = paramBuilder != null ? 
                    new SwimLaneDetailScreenAddress(laneId, paramBuilder) 
                    : new SwimLaneDetailScreenAddress(laneId);
            }

            var showMoreTile = new AddressRedirectionViewModel(targetAddress);
            // Example: 14 items with threshold 10 removes four, then appends the tile for 11 in
            // all; exactly 10 items removes none and still appends the tile.
            var rangeCount = result.Count - threshold;

            if (rangeCount > 0)
                result.RemoveRange(threshold, rangeCount);
            
            result.Add(new ShowMoreTileContainer(address, showMoreTile));
        }
        
        public static IAddressable ExtractAddress(this ContentDataContainerContractData container)
        {
            return new ContentContainerAddress(container.Address);
        }
    }
}
