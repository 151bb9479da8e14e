using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Sort
{
    /// <summary>
    /// The sort a list is shown with: one of the options' keys (null is relevance) and an order.
    /// It travels in the list's address as the sort-settings parameters.
    /// </summary>
    public readonly struct SortSettings : IEquatable<SortSettings>
    {
        public const string SortKeyParamName = "sort-settings-sort-key";
        public const string SortOrderParamName = "sort-settings-sort-order";

        public SortSettingsOptions Options { get; }
        public string SortKey { get; }
        public SortOrder SortOrder { get; }

        public SortSettings(SortSettingsOptions options, string sortKey, SortOrder sortOrder)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            SortKey = sortKey;
            SortOrder = sortOrder;
        }

        /// <summary>
        /// Reads the sort from the address; an address without sort parameters has the default
        /// sort, and one with an order but no key is sorted by relevance.
        /// </summary>
        public SortSettings(SortSettingsOptions options, IAddressable address)
            : this(options, options?.DefaultSortKey, options?.DefaultSortOrder ?? SortOrder.Descending)
        {
            if (address != null && address.TryGetParameter(SortOrderParamName, out string _))
            {
                (SortKey, SortOrder) = address.GetSortSettings(options.DefaultSortOrder);
            }
        }

        public bool IsDefault => SortKey == Options.DefaultSortKey && SortOrder == Options.DefaultSortOrder;

        public SortSettings Default => new SortSettings(Options, Options.DefaultSortKey, Options.DefaultSortOrder);

        /// <summary>
        /// A null key keeps the current key, a null order the current order.
        /// </summary>
        public SortSettings With(string sortKey = null, SortOrder? sortOrder = null) =>
            new SortSettings(Options, sortKey ?? SortKey, sortOrder ?? SortOrder);

        public AddressParameters ToContainerAddressParams()
        {
            var builder = AddressParameters.Builder().Add(SortOrderParamName, SortOrder.ToQueryParam());
            return SortKey == null ? builder.Build() : builder.Add(SortKeyParamName, SortKey).Build();
        }

        public IAddressable UpdateAddress(IAddressable address) =>
            address.WithoutParameter(SortKeyParamName).WithUpdatedParameters(ToContainerAddressParams());

        public bool Equals(SortSettings other) =>
            Equals(Options, other.Options) && SortKey == other.SortKey && SortOrder == other.SortOrder;

        public override bool Equals(object obj) => obj is SortSettings other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Options, SortKey, SortOrder);

        public static bool operator ==(SortSettings x, SortSettings y) => x.Equals(y);

        public static bool operator !=(SortSettings x, SortSettings y) => !x.Equals(y);
    }

    public static class SortOrderExtensions
    {
        public static string ToQueryParam(this SortOrder sortOrder) => sortOrder == SortOrder.Ascending ? "asc" : "desc";

        /// <summary>
        /// "asc" or "desc" (or the member name); anything else gives the default.
        /// </summary>
        public static SortOrder ToSortOrder(this string value, SortOrder defaultOrder = SortOrder.Descending)
        {
            if (string.Equals(value, "asc", StringComparison.OrdinalIgnoreCase))
                return SortOrder.Ascending;
            if (string.Equals(value, "desc", StringComparison.OrdinalIgnoreCase))
                return SortOrder.Descending;
            return Enum.TryParse(value, true, out SortOrder order) ? order : defaultOrder;
        }
    }
}
