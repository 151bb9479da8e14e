/*
 * Holds the criteria of a route search: nullable From/To bounds for distance, ascent and slopes,
 * text, tags, countries, authors, ownership and inclusion flags, and sort settings. Every instance
 * comes from one private constructor that replaces null text and lists with empty values. CopyWith
 * gives an independent copy to change, while WithCommunityRoutes changes the instance itself. Only
 * the distance and ascent bounds, text, tags and countries travel through an address, and equality
 * and hashing compare every field, with lists taken in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MPCommon.Messages;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Search;
using Sydenor.Backend.Sort;

namespace Sydenor.Backend.Route.Search.Model
{
    public partial class RouteFilterData : ISearchFilterData, IEquatable<RouteFilterData>
    {
        public (int? From, int? To) Distance { get; set; }
        public (int? From, int? To) Ascended { get; set; }
        public (int? From, int? To) MaxSlope { get; set; }
        public (int? From, int? To) AvgSlope { get; set; }

        public string SearchedText { get; set; }
        public List<string> SelectedTags { get; set; }
        public List<CountryIso3166> Countries { get; set; }
        public List<string> Authors { get; set; }
        public bool CreatedByFriends { get; set; }
        public bool CreatedByMe { get; set; }
        public bool IncludeCommunityRoutes { get; set; }
        public bool IncludeNonArRoutes { get; set; }

        public string SortBy { get; set; }
        public SortOrder SortOrder { get; set; }

        /// <summary>
        /// Each read builds a new instance, so callers may change it freely: all bounds unset,
        /// empty text and lists, flags false, SortBy null and SortOrder Descending.
        /// </summary>
        public static RouteFilterData DefaultState =>
            new(
                distance: (null, null),
                ascended: (null, null),
                maxSlope: (null, null),
                avgSlope: (null, null)
            );

        /// <summary>
        /// Range, text, tag and country filter with no slope bound, authors or flags.
        /// </summary>
        public RouteFilterData((int? From, int? To) distance, (int? From, int? To) ascended, string searchedText,
            List<string> selectedTags, List<CountryIso3166> countries)
            : this(distance, ascended, (null, null), (null, null), searchedText, selectedTags, countries)
        {
        }

        /// <summary>
        /// Every other constructor, Copy and DefaultState end here. Null text and lists become
        /// empty values, so a new instance holds no null collection; the public setters can still
        /// store null later, which is why Equals, UpdateAddress and GetHashCode check for it.
        /// </summary>
        private RouteFilterData(
            (int? From, int? To) distance,
            (int? From, int? To) ascended,
            (int? From, int? To) maxSlope,
            (int? From, int? To) avgSlope,
            string searchedText = default,
            List<string> selectedTags = default,
            List<CountryIso3166> countries = default,
            List<string> authors = default,
            bool createdByFriends = false,
            bool createdByMe = false,
            bool includeCommunityRoutes = false,
            bool includeNonArRoutes = false,
            string sortBy = default,
            SortOrder sortOrder = SortOrder.Descending
        )
        {
            Distance = (distance.From, distance.To);
            Ascended = (ascended.From, ascended.To);
            MaxSlope = (maxSlope.From, maxSlope.To);
            AvgSlope = (avgSlope.From, avgSlope.To);
            SearchedText = searchedText ?? string.Empty;
            SelectedTags = selectedTags ?? new List<string>();
            Countries = countries ?? new List<CountryIso3166>();
            Authors = authors ?? new List<string>();
            CreatedByFriends = createdByFriends;
            CreatedByMe = createdByMe;
            IncludeCommunityRoutes = includeCommunityRoutes;
            IncludeNonArRoutes = includeNonArRoutes;
            SortBy = sortBy;
            SortOrder = sortOrder;
        }

        /// <summary>
        /// The change runs on the copy, never on this instance, and the copy owns new lists, so
        /// adding or removing items leaves the original's lists as they were; the items themselves
        /// are the same objects in both.
        /// </summary>
        public RouteFilterData CopyWith(Action<RouteFilterData> change = null)
        {
            var copy = Copy();
            change?.Invoke(copy);
            return copy;
        }

        /// <summary>
        /// Unlike CopyWith, this sets the flag on this instance and returns it, so every holder of
        /// the same reference sees the change.
        /// </summary>
        public RouteFilterData WithCommunityRoutes()
        {
            IncludeCommunityRoutes = true;
            return this;
        }

        private RouteFilterData Copy()
        {
            // ToList gives the copy its own lists; a null list stays null here and the constructor
            // then turns it into an empty list.
            return new RouteFilterData(Distance,
                Ascended,
                MaxSlope,
                AvgSlope,
                SearchedText,
                SelectedTags?.ToList(),
                Countries?.ToList(),
                Authors?.ToList(),
                CreatedByFriends,
                CreatedByMe,
                IncludeCommunityRoutes,
                IncludeNonArRoutes,
                SortBy,
                SortOrder);
        }


        private const string MinDistanceParamName = "search-min-distance";
        private const string MaxDistanceParamName = "search-max-distance";
        private const string MinAscendedParamName = "search-min-ascended";
        private const string MaxAscendedParamName = "search-max-ascended";
        private const string TextParamName = "search-text";
        private const string TagsParamName = "search-tags";
        private const string CountriesParamName = "search-countries";

        /// <summary>
        /// Reads the filter that UpdateAddress wrote; an address without it gives the default state.
        /// Countries are held as two-letter codes; unknown codes are dropped.
        /// </summary>
        public static RouteFilterData FromAddress(IAddressable address)
        {
            // A missing parameter, or one TryGetParameter cannot read as an int, gives an unset
            // bound.
            int? Read(string name) => address.TryGetParameter<int>(name, out var value) ? value : null;
            // A missing or empty parameter gives an empty list; otherwise the value is split on
            // commas with no trimming, so "a,b" gives ["a", "b"] and "a, b" gives ["a", " b"].
            List<string> ReadList(string name) =>
                address.TryGetParameter(name, out string value) && !string.IsNullOrEmpty(value) ? value.Split(',').ToList() : new List<string>();
            // The result of the call is not checked; text is passed on as it was left, and the
            // constructor turns a null into an empty string.
            address.TryGetParameter(TextParamName, out string text);
            // Each code is matched ignoring case against the TwoLetterCode of the known countries;
            // a code with no match yields null and is dropped, so "fr,zz" keeps only the entry for
            // "FR" when no country has the code "ZZ".
            var countries = ReadList(CountriesParamName)
                .Select(code => CountryIso3166.Countries.FirstOrDefault(c => string.Equals(c.TwoLetterCode, code, StringComparison.OrdinalIgnoreCase)))
                .Where(c => c != null).ToList();
            // The public constructor leaves slopes unbounded, authors empty, all flags false,
            // SortBy null and SortOrder Descending.
            return new RouteFilterData((Read(MinDistanceParamName), Read(MaxDistanceParamName)),
                (Read(MinAscendedParamName), Read(MaxAscendedParamName)), text, ReadList(TagsParamName), countries);
        }

        /// <summary>
        /// The address with this filter's range, text, tag and country values; unset bounds are removed from it.
        /// </summary>
        public IAddressable UpdateAddress(IAddressable address)
        {
            // A bound with a value is written; an unset one removes the parameter, so a bound
            // cleared in the filter does not linger in the address.
            IAddressable Bound(IAddressable addr, string name, int? value) =>
                value is { } v ? addr.WithUpdatedParameter(name, v) : addr.WithoutParameter(name);
            // Text, tags and countries are always written, even when empty, and FromAddress reads
            // an empty list parameter as an empty list. A tag that contains a comma comes back as
            // two tags.
            address = address
                .WithUpdatedParameter(TextParamName, SearchedText ?? string.Empty)
                .WithUpdatedParameter(TagsParamName, string.Join(",", SelectedTags ?? new List<string>()))
                .WithUpdatedParameter(CountriesParamName, string.Join(",", (Countries ?? new List<CountryIso3166>()).Select(c => c.TwoLetterCode)));
            address = Bound(address, MinDistanceParamName, Distance.From);
            address = Bound(address, MaxDistanceParamName, Distance.To);
            address = Bound(address, MinAscendedParamName, Ascended.From);
            return Bound(address, MaxAscendedParamName, Ascended.To);
        }

        public bool AffectsSlope => AffectsSlopeMax || AffectsSlopeAvg;

        public bool ShouldDisableTerrainTags => AffectsAscend;

        /// <summary>
        /// Two nulls are equal, a null and a non-null are not, and otherwise the typed Equals
        /// decides.
        /// </summary>
        public static bool operator ==(RouteFilterData left, RouteFilterData right)
        {
            return (left is null && right is null) ||
                   (left is not null && left.Equals(right));
        }

        public static bool operator !=(RouteFilterData left, RouteFilterData right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Lists count as equal only when both are null or both hold equal items in the same order,
        /// so ["a", "b"] differs from ["b", "a"], and a null list differs from an empty one.
        /// </summary>
        public bool Equals(RouteFilterData other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            return Distance.Equals(other.Distance)
                   && Ascended.Equals(other.Ascended)
                   && MaxSlope.Equals(other.MaxSlope)
                   && AvgSlope.Equals(other.AvgSlope)
                   && SearchedText == other.SearchedText
                   && (SelectedTags != null && other.SelectedTags != null &&
                       SelectedTags.SequenceEqual(other.SelectedTags) ||
                       (SelectedTags == null && other.SelectedTags == null))
                   && (Countries != null && other.Countries != null &&
                       Countries.SequenceEqual(other.Countries) ||
                       (Countries == null && other.Countries == null))
                   && (Authors != null && other.Authors != null && Authors.SequenceEqual(other.Authors) ||
                       (Authors == null && other.Authors == null))
                   && CreatedByFriends == other.CreatedByFriends
                   && CreatedByMe == other.CreatedByMe
                   && IncludeCommunityRoutes == other.IncludeCommunityRoutes
                   && IncludeNonArRoutes == other.IncludeNonArRoutes
                   && SortBy == other.SortBy
                   && SortOrder == other.SortOrder;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RouteFilterData)obj);
        }

        /// <summary>
        /// The lists are hashed by their contents in order, as Equals compares them. Nesting is
        /// needed because HashCode.Combine takes at most eight values.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(
                HashCode.Combine(Distance, Ascended, MaxSlope, AvgSlope, SearchedText, ListHash(SelectedTags),
                    ListHash(Countries), ListHash(Authors)),
                CreatedByFriends,
                CreatedByMe,
                IncludeCommunityRoutes,
                IncludeNonArRoutes,
                SortBy, SortOrder);
        }

        /// <summary>
        /// A null list hashes to 0; otherwise items are added in order, matching the
        /// order-sensitive comparison in Equals.
        /// </summary>
        private static int ListHash<T>(List<T> list)
        {
            if (list == null) return 0;
            var hash = new HashCode();
            foreach (var item in list) hash.Add(item);
            return hash.ToHashCode();
        }
    }
}
