using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Sort;
using Xunit;

namespace Sydenor.Tests.Backend.ContentProvider
{
    public class SortSettingsTests
    {
        private static readonly SortSettingsOptions Options = SortSettingsOptions.DefaultRouteSortSettings;

        [Fact]
        public void SortTravelsInTheCollectionAddressAndReadsBack()
        {
            // An address without sort parameters shows the default sort (rating, descending).
            var plain = new CollectionDetailScreenAddress("alps", "Route");
            var read = new SortSettings(Options, plain);
            Assert.True(read.IsDefault);
            Assert.Equal(SortSettingsOptions.RouteSortKeys.Rating, read.SortKey);

            // Relevance (no key) stays relevance; it does not fall back to the default key.
            var relevance = new SortSettings(Options, null, SortOrder.Ascending);
            var address = new CollectionDetailScreenAddress("alps", "Route", relevance);
            Assert.Equal((null, SortOrder.Ascending), address.GetSortSettings());
            Assert.Equal(relevance, new SortSettings(Options, address));

            // A new sort replaces the one the address carries.
            var byName = relevance.With(SortSettingsOptions.RouteSortKeys.Name, SortOrder.Descending);
            var updated = byName.UpdateAddress(address);
            Assert.Equal((SortSettingsOptions.RouteSortKeys.Name, SortOrder.Descending), updated.GetSortSettings());
            Assert.True(byName == new SortSettings(Options, updated));
        }
    }
}
