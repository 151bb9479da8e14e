/*
 * Builds the route search filter panel: distance and elevation sliders, one tag list per tag group
 * and a country search section. It keeps a RouteFilterData in step with what the user picks.
 * Initialize creates the sliders. UnitSystem must then be set, and SetData fills ranges, values,
 * tags and countries before it enables listening. Handlers write to FilterData only while
 * listeningEnabled is true. Country names load asynchronously, with a built-in list as fallback.
 */
using Sydenor.Backend.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using MPCommon.Messages;
using NLog;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Search.Model;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Search;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Route.Search.FilterPanel
{
    public class RouteFilterPanelView : FilterPanelView
    {
        private const int CountrySearchCharLimit = 2;
        
        private RangeSliderView distanceSliderView;
        private RangeSliderView ascendedSliderView;

        /// <summary>
        /// Keyed by a country name that MatchCountry tests against the search text. It starts empty
        /// and is replaced when InitializeCountriesDict finishes, so searches typed before then
        /// find nothing.
        /// </summary>
        private Dictionary<string, CountryIso3166> countries = new Dictionary<string, CountryIso3166>();
        
        private UnitSystem unitSystem;
        /// <summary>
        /// The list for the group with slug "terrain"; stays null when no such group exists.
        /// </summary>
        private TagListView terrainSection;
        private RouteFilterData filterData;
        private IRouteManager routeManager;
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        public RouteFilterData FilterData => filterData;

        protected override void Awake()
        {
            base.Awake();
            routeManager = IoC.Get<IRouteManager>();
        }

        public UnitSystem UnitSystem
        {
            get { return unitSystem; }
            set
            {
                // SetUnits writes to both sliders, so this needs the sliders that Initialize
                // creates. All later conversions use the system set here.
                unitSystem = value;
                SetUnits();
            }
        }

        private void SetUnits()
        {
            distanceSliderView.Unit = FilterDataConvertor.GetDistanceUnit(UnitSystem);
            ascendedSliderView.Unit = FilterDataConvertor.GetAscendedUnit(UnitSystem);
        }

        public void SetData(RouteFilterData data, RouteFilterSetup setup)
        {
            // Ranges are applied before values, converted from data units into the current
            // UnitSystem. listeningEnabled is switched on only at the end, so the handlers ignore
            // changes raised while the controls are filled.
            filterData = data;
            distanceSliderView.SetRange(FilterDataConvertor.ConvertDistanceToUser(setup.DistanceRange, UnitSystem));
            ascendedSliderView.SetSegmentedRangeValues(FilterDataConvertor.ConvertAscendedToUser(setup.AscendedSliderValues, UnitSystem));
            
            distanceSliderView.Values = FilterDataConvertor.ConvertDistanceToUser(data.Distance, UnitSystem);
            ascendedSliderView.Values = FilterDataConvertor.ConvertAscendedToUser(data.Ascended, UnitSystem);
            
            PopulateTagSections(setup.Tags);
            AddCountrySearchSection();
            UpdateTagsVisibility();

            listeningEnabled = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            distanceSliderView = CreateSliderSection("distanceSliderView", I18n.Get("SearchFilterDistance"));
            ascendedSliderView = CreateSliderSection("ascendedSliderView", I18n.Get("SearchFilterElevation"));
        }

        protected override void OnResetButton()
        {
            base.OnResetButton();
            distanceSliderView.SetValuesToDefault();
            ascendedSliderView.SetValuesToDefault();
        }

        private void PopulateTagSections(IEnumerable<RouteTagGroupData> groups)
        {
            var section = AddSection("Section_tags", I18n.Get("SearchFilterCategoriesLabel"));
            foreach (var group in groups)
            {
                var tagList = UIRect.Create<RouteTagListView>("subsection");
                // Buttons start selected when their slug is already in FilterData.SelectedTags, so
                // filterData must be set before this runs.
                tagList.SetGroup(group, FilterData.SelectedTags);
                tagList.SelectionChanged = OnTagsChanged;
                tagList.NeedsNavigationUpdate = section.NeedsNavigationUpdate;
                
                if (group.Slug == "terrain")
                {
                    tagList.SetDisableLabel(I18n.Get("SearchFilterTerrainTagsDisabled"));
                    terrainSection = tagList;
                }
                
                section.AddItem(tagList);
                tagLists.Add(tagList);
            }
            NeedsLayoutChildren = true;
        }

        private async Task InitializeCountriesDict()
        {
            try
            {
                countries = await routeManager.GetCountriesAsync();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Available countries fetch failed [Err: {Err}]", ex.Message);
            }
            
            // A failed fetch leaves countries unchanged, so a failure, an empty result or a null
            // result all fall back to CountryIso3166Extensions.Countries.
            if(countries.IsNullOrEmpty())
                countries = CountryIso3166Extensions.Countries;
        }

        private void AddCountrySearchSection()
        {
            var section = AddSection("Section_country", I18n.Get("SearchFilterCountry"));
            var input = UIRect.Create<SearchFieldPanePartView>("inputField");
            input.MinInputLength = CountrySearchCharLimit;
            input.Height = 80f;
            LabelFactory.Design3.Style(input.InputField.Label, LabelStyles.Text24);
            section.AddItem(input);

            var matchesView = UIRect.Create<TagListView>("matchedCountries");
            section.AddItem(matchesView);
            var selectedView = UIRect.Create<TagListView>("SelectedCountries");
            section.AddItem(selectedView);

            FilterData.Countries.ForEach(country =>
            {
                selectedView.AddButton(country, true);
            });

            // Not awaited: the handlers read the countries field each time they run, so they pick
            // up the fetched list once it arrives.
            InitializeCountriesDict().AsyncCall();

            
            input.ValueChanged += text =>
            {
                matchesView.ClearButtons();
                section.NeedsLayoutChildren = true;
                section.NeedsNavigationUpdate?.Invoke();

                // Matches are cleared on every edit, so input shorter than two characters leaves
                // the list empty. Countries whose TwoLetterCode is already among the selected
                // buttons' tags are skipped.
                if (text.Length < CountrySearchCharLimit) return;
                var selected = selectedView.Buttons.Select(button => button.FilterTag);

                countries.Where(country => MatchCountry(country.Key, text)).Where(country => !selected.Contains(country.Value.TwoLetterCode)).ToList().ForEach(match =>
                {
                    matchesView.AddButton(match.Value, false);
                });
                LayoutChildren();
                ScrollToBottom();
            };

            matchesView.SelectionChanged = button =>
            {
                matchesView.RemoveButton(button, false);
                selectedView.AddButton(button);
                OnCountriesChanged(button);
                section.NeedsLayoutChildren = true;
            };
            
            selectedView.SelectionChanged = button =>
            {
                // A deselected country goes back to the match list only if the trimmed search text
                // is long enough and MatchCountry accepts its name. FilterData.Countries is
                // updated either way.
                var matching = input.InputField.Text.Trim().Length >= CountrySearchCharLimit && MatchCountry(button.Text, input.InputField.Text);
                if(matching)
                {
                    matchesView.AddButton(button);
                }
                selectedView.RemoveButton(button, !matching);
                OnCountriesChanged(button);
                section.NeedsLayoutChildren = true;
            };
            
            NeedsLayoutChildren = true;

            ResetButtonClicked += () =>
            {
                input.Clear();
                selectedView.ClearButtons();
                ClearCountries();
                NeedsLayoutChildren = true;
            };
        }
        
        /// <summary>
        /// Returns true when any space-separated word of the country name starts with the key, ignoring case.
        /// </summary>
        /// <param name="country"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static bool MatchCountry(string country, string key)
        {
            // Example: for "United Kingdom" and key "ki", the name splits into "United" and
            // "Kingdom"; "Kingdom" starts with "ki", so the result is true.
            return !string.IsNullOrWhiteSpace(key) && country.Split(' ').Any(word => word.StartsWith(key, StringComparison.OrdinalIgnoreCase));
        }

        protected override void OnSlidersChanged(float? min, float? max)
        {
            if (!listeningEnabled)
                return;
            // Slider values are converted back to data units. A new range can change
            // ShouldDisableTerrainTags, so terrain tags are checked again.
            FilterData.Distance = FilterDataConvertor.ConvertDistanceToData(distanceSliderView.Values, UnitSystem);
            FilterData.Ascended = FilterDataConvertor.ConvertAscendedToData(ascendedSliderView.Values, UnitSystem);
            UpdateTagsVisibility();
        }

        protected override void OnTagsChanged(FilterButtonExtraCrossView button)
        {
            if (!listeningEnabled)
                return;
            
            // Adding goes through Distinct, so a second "hilly" leaves ["hilly"] unchanged.
            // Removing uses Except. Both paths build a new list.
            FilterData.SelectedTags = button.Selected ? FilterData.SelectedTags.Concat(new[] { button.FilterTag }).Distinct().ToList() : FilterData.SelectedTags.Except(new[] { button.FilterTag }).ToList();
        }
        
        private void OnCountriesChanged(SearchFilterButtonView button)
        {
            // Only CountryFilterButtonExtraCrossView buttons carry a Country; any other button is
            // ignored.
            if (!listeningEnabled || button is not CountryFilterButtonExtraCrossView selectedCountryButtonView) return;
            FilterData.Countries = button.Selected ? FilterData.Countries.Concat(new[] { selectedCountryButtonView.Country }).Distinct().ToList() : FilterData.Countries.Except(new[] { selectedCountryButtonView.Country }).ToList();
        }

        private void ClearCountries()
        {
            FilterData.Countries.Clear();
        }
        
        private void UpdateTagsVisibility()
        {
            if (terrainSection == null) {
                return;
            }
            if (FilterData.ShouldDisableTerrainTags) {
                // The pattern has no anchors, so any slug containing flat, hilly or mountain is
                // removed, e.g. "mountain-pass". Disable follows the same flag, so the section
                // re-enables when the flag clears.
                FilterData.SelectedTags.RemoveAll(t => System.Text.RegularExpressions.Regex.IsMatch(t, "flat|hilly|mountain"));
            }
            terrainSection.Disable = FilterData.ShouldDisableTerrainTags;
        }
    }
}
