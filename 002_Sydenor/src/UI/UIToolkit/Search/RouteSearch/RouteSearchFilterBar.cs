/*
 * Builds and redraws a bar of removable route-filter chips from a filter state. Init stores the
 * state, adds a fixed set of built-in groups plus one group per supplied tag group, wires each
 * group's callbacks and draws the bar. The public UpdateFilter swaps in a new state from outside.
 * When a chip is toggled, ButtonStateChanged derives a changed copy of the filter through the
 * slug-based private UpdateFilter, redraws the bar and then raises FilterChanged. Each redraw
 * clears Root and adds every group's buttons back, with a separator after each group that has
 * visible buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Search;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Search.Filters;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Search.RouteSearch
{
	public class RouteSearchFilterBar
	{
		public UnitSystem UnitSystem { get; set; }
		private const string CommunityRoutesTag = "community-routes";
		private const string NonArRoutesTag = "non-ar-routes";

		/// <summary>
		/// Slugs built from this prefix name range chips rather than tags, and toggling one resets
		/// the matching range to its default.
		/// </summary>
		private const string VirtualSlugPrefix = "virtual-";
		public const string VirtualTagDistanceRange = VirtualSlugPrefix + "tag-distance-range";
		public const string VirtualTagAscendRange = VirtualSlugPrefix + "tag-ascend-range";
		public const string VirtualTagAvgGradeRange = VirtualSlugPrefix + "tag-avg-grade-range";
		public const string VirtualTagMaxGradeRange = VirtualSlugPrefix + "tag-max-grade-range";

		public const string CountriesSlug = "countries";
		/// <summary>
		/// The prefix is followed by a two-letter country code, so "country-fr" stands for the code
		/// "fr".
		/// </summary>
		public const string VirtualCountrySlug = "country-";
		public const string AuthorsSlug = "authors";
		/// <summary>
		/// The prefix is followed by an author id, and toggling such a chip removes that id from
		/// Authors.
		/// </summary>
		public const string VirtualAuthorSlug = "author-";
		public const string VirtualAuthorMeSlug = "me-author";
		public const string VirtualAuthorFriendsSlug = "friends-author";

		public VisualElement Root { get; private set; }
		public Action<ISearchFilterData> FilterChanged { get; set; }

		/// <summary>
		/// Groups are kept in on-screen order; separators gets one entry per group, but UpdateState
		/// hands them out in order only to groups that have visible buttons.
		/// </summary>
		readonly List<SearchFilterGroup> filterButtonGroups = new();
		readonly System.Collections.Generic.List<UnityEngine.UIElements.VisualElement> separators = new System.Collections.Generic.List<UnityEngine.UIElements.VisualElement>();

		private ISearchFilterData filterState;
		/// <summary>
		/// Init and UpdateFilter can only turn this on, because they use |=; only UpdateState turns
		/// it off, when the bar would otherwise be empty.
		/// </summary>
		private bool showOnlyCheckedTags = false;

		public RouteSearchFilterBar(UnityEngine.UIElements.VisualElement root)
		{
			this.Root = root;
			// Falls back to the enum default when there is no profile manager or no user.
			this.UnitSystem = IoC.Get<IUserProfileManager>()?.GetUser()?.UnitSystem ?? default;
			root.Clear();
		}

		/// <summary>
		/// Must run before any chip is toggled, because the private UpdateFilter casts filterState
		/// to RouteFilterData. A second call adds another full set of groups and separators, since
		/// Populate never clears the lists.
		/// </summary>
		public void Init(IReadOnlyList<FilterTagGroup> data, ISearchFilterData filter, bool showOnlyChecked = false)
		{
			this.filterState = filter;
			this.showOnlyCheckedTags |= showOnlyChecked;
			Populate(data);
			foreach (var group in this.filterButtonGroups)
			{
				// The groups call back here, so a toggle or a button refresh in any group redraws
				// the whole bar.
				group.ButtonChecked = this.ButtonStateChanged;
				group.ButtonsRefreshed = UpdateState;
			}

			Root.Clear();
			UpdateState();
		}

		public void UpdateFilter(ISearchFilterData filter, bool showOnlyChecked = false)
		{
			filterState = filter;
			this.showOnlyCheckedTags |= showOnlyChecked;
			UpdateState();
		}

		VisualElement CreateSeparator()
		{
			var separator = new VisualElement() { name = "separator" };
			separator.AddToClassList("filter-separator");
			return separator;
		}

		/// <summary>
		/// Adds eight built-in groups ahead of the caller's tag groups and then one separator per
		/// group; the order of the groups here is the order on screen.
		/// </summary>
		protected virtual void Populate(IReadOnlyList<FilterTagGroup> data)
		{
			filterButtonGroups.Add(new DistanceSearchFilterGroup(this.UnitSystem));
			filterButtonGroups.Add(new ElevationSearchFilterGroup(this.UnitSystem));
			filterButtonGroups.Add(new AvgGradeSearchFilterGroup());
			filterButtonGroups.Add(new MaxGradeSearchFilterGroup());
			filterButtonGroups.Add(new AuthorSearchFilterGroup());
			filterButtonGroups.Add(new SingleButtonFilterGroup(CommunityRoutesTag, I18n.Get("CommunityRoutesIncluded"),
				filter => filter is RouteFilterData routeFilter && routeFilter.IncludeCommunityRoutes));
			filterButtonGroups.Add(new SingleButtonFilterGroup(NonArRoutesTag, I18n.Get("NonArRoutesIncluded"),
				filter => filter is RouteFilterData routeFilter && routeFilter.IncludeNonArRoutes));
			filterButtonGroups.Add(new CountrySearchFilterGroup());

			data.ForEach(x => filterButtonGroups.Add(new SearchFilterGroup(x, true)));
			separators.AddRange(filterButtonGroups.Select(x => CreateSeparator()));
		}

		/// <summary>
		/// Rebuilds Root from scratch. If groups show 2, 0 and 3 visible buttons, the first and
		/// third groups take separators[0] and [1], and the separator after the last non-empty
		/// group is then hidden so the bar does not end with one.
		/// </summary>
		void UpdateState()
		{
			Root.Clear();
			var separatorIndex = 0;
			separators.ForEach(x => x.SetDisplay(false));
			filterButtonGroups.ForEach(x => x.UpdateButtons(filterState, showOnlyCheckedTags));
			VisualElement lastSeparator = null;

			var totalTags = 0;
			foreach (var buttonGroup in filterButtonGroups)
			{
				foreach (var button in buttonGroup.Buttons)
				{
					Root.Add(button.Root);
				}

				// Only displayed buttons count here, while hidden buttons are still added to Root.
				var buttonsInGroup = buttonGroup.Buttons.Count(x => x.GetDisplay());

				if (buttonsInGroup == 0) continue;
				totalTags += buttonsInGroup;
				lastSeparator = separators[separatorIndex++];
				lastSeparator.SetDisplay(buttonsInGroup > 0);
				Root.Add(lastSeparator);
			}

			// If show-only-checked mode leaves nothing visible, the bar switches to showing all
			// tags and redraws once; the recursion stops because the flag is now false.
			if (totalTags == 0 && showOnlyCheckedTags)
			{
				showOnlyCheckedTags = false;
				UpdateState();
			}
			else
			{
				lastSeparator?.SetDisplay(false);
			}
		}

		/// <summary>
		/// Returns a changed copy of the current filter, and the slug decides which field changes.
		/// Range, country and named-author chips ignore buttonSelected and only clear or remove.
		/// Any slug that matches none of the checks is treated as a plain tag and is added to or
		/// removed from SelectedTags.
		/// </summary>
		ISearchFilterData UpdateFilter(string slug, bool buttonSelected)
		{
			return ((RouteFilterData)this.filterState).CopyWith(newState =>
			{
				if (slug == VirtualTagDistanceRange)
				{
					newState.Distance = default;
					return;
				}
				if (slug == VirtualTagAscendRange)
				{
					newState.Ascended = default;
					return;
				}
				if (slug == VirtualTagAvgGradeRange)
				{
					newState.AvgSlope = default;
					return;
				}
				if (slug == VirtualTagMaxGradeRange)
				{
					newState.MaxSlope = default;
					return;
				}

				if (slug.StartsWith(VirtualCountrySlug))
				{
					var twoLetterCode = slug.Substring(VirtualCountrySlug.Length);
					// Looks up the country by the code that follows the prefix.
					CountryIso3166 country = CountryIso3166.Countries.FirstOrDefault(x => x.TwoLetterCode == twoLetterCode);
					newState.Countries.Remove(country);
					return;
				}

				if (slug == CommunityRoutesTag)
				{
					newState.IncludeCommunityRoutes = buttonSelected;
					return;
				}

				if (slug == NonArRoutesTag)
				{
					newState.IncludeNonArRoutes = buttonSelected;
					return;
				}

				if (slug == VirtualAuthorFriendsSlug)
				{
					newState.CreatedByFriends = buttonSelected;
					return;
				}

				if (slug == VirtualAuthorMeSlug)
				{
					newState.CreatedByMe = buttonSelected;
					return;
				}

				if (slug.StartsWith(VirtualAuthorSlug))
				{
					string authorId = slug.Substring(VirtualAuthorSlug.Length);
					newState.Authors.Remove(authorId);
					return;
				}

				if (buttonSelected)
				{
					newState.SelectedTags.Add(slug);
				}
				else
				{
					newState.SelectedTags.Remove(slug);
				}
			});
		}

		void ButtonStateChanged(string slug, bool buttonSelected)
		{
			// The state is replaced and the bar redrawn before listeners receive the new filter.
			filterState = UpdateFilter(slug, buttonSelected);
			UpdateState();
			FilterChanged?.Invoke(filterState);
		}

		/// <summary>
		/// Gives every possible button of every group the same up, down, left and right targets,
		/// including buttons that are not shown now; the left and right targets also receive Root.
		/// </summary>
		public void NestedNavigation(UitkNavigation navigation,
			UitkNavigation.NavTarget up = default,
			UitkNavigation.NavTarget down = default,
			UitkNavigation.NavTarget left = default,
			UitkNavigation.NavTarget right = default)
		{
			foreach (var filterButton in filterButtonGroups.SelectMany(x => x.PossibleButtons).Select(x => x.ButtonElement).ToList())
			{
				filterButton.Navigation(navigation)
					.Left(Root, left)
					.Right(Root, right)
					.Down(down)
					.Up(up);
			}
		}
	}
}
