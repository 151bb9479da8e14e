/*
 * Drives an overlay panel where the user edits a route search filter: distance, ascent, two grade
 * ranges, tag categories, community and non-AR options, countries and authors. Init must run
 * before any other interaction, because it fetches the user profile manager, puts the filter
 * returned by CopyWith into the controller, builds the tag buttons and pushes every value into the
 * widgets. After that, each widget handler writes straight into controller.Filter and mirrors the
 * value into its paired widget with SetValueWithoutNotify, so a slider and its text field do not
 * keep triggering each other. Country and author text goes to the controller for searching. The
 * results come back through CountrySearchResults and AuthorSearchResults, which cache them and
 * rebuild them into buttons. Apply closes the screen and passes the edited filter to
 * FilterApplied, while the close button, the background and Escape close it without raising that
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Search.Filters;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Search.RouteSearch
{
    /// <summary>
    /// Screen half of a screen and controller pair. The controller component holds the filter being
    /// edited and runs the searches, while this class owns the widgets and keeps them in step with
    /// controller.Filter.
    /// </summary>
    public class RouteSearchFiltersScreen : UitkScreen, IScaling<DashboardScaling>
    {
        public override string AnalyticName => "route-search-filters";

        protected override bool ApplySafeRightOffset => true;

        /// <summary>
        /// Number of slots a result list fills before an expand button takes over. With more than 4
        /// country results, 3 stay visible and the fourth slot is the expand button. Authors follow
        /// the same rule with 6, keeping 5 visible.
        /// </summary>
        private const int MaxCountriesToShow = 4;
        private const int MaxAuthorsToShow = 6;
        /// <summary>
        /// Slug of the tag group whose buttons are swapped for an unavailable message whenever
        /// Filter.ShouldDisableTerrainTags is true. PopulateTags matches groups against it.
        /// </summary>
        private const string TerrainCategorySlug = "terrain";

        /// <summary>
        /// Assigned once in CreateController; every read of Filter on this screen goes through it.
        /// </summary>
        private RouteSearchFiltersController controller;

        /// <summary>
        /// Null until Init runs. UpdateAuthors builds the selected-author buttons with it, so it
        /// must be set before the first redraw.
        /// </summary>
        private IUserProfileManager userProfileManager;

        /// <summary>
        /// Bounds in filter data units. A slider thumb at either end, or typed input past the
        /// range, stores null, meaning no limit on that side. Elevation has no such pair:
        /// AscendedSliderMapping plays that role, with its first and last entries as the two ends.
        /// </summary>
        private static readonly (int, int) DistanceRange = (0, 150_000);
        private static readonly (int, int) AvgGradeRange = (-15, 25);
        private static readonly (int, int) MaxGradeRange = (-10, 30);

        // slider mapping
        private static readonly int[] AscendedSliderMapping = { 0, 150, 500, 1500, 3000 };

        /// <summary>
        /// Placeholder strings for empty fields, which stand for an unset bound. The trailing "+"
        /// on the maximums marks the open upper end. The distance and elevation maximums switch
        /// text with UnitSystem because those fields show user units, not data units.
        /// </summary>
        private string MinDistancePlaceholder => "0";

        private string MaxDistancePlaceholder => UnitSystem == global::PeldaRia.Utils.Units.UnitSystem.Metric ? "150+" : "93+";

        private string MinElevationPlaceholder => "0";

        private string MaxElevationPlaceholder => UnitSystem == global::PeldaRia.Utils.Units.UnitSystem.Metric ? "3000+" : "9800+";

        private string MinAvgGradePlaceholder => "-15";
        private string MaxAvgGradePlaceholder => "25+";
        private string MinMaxGradePlaceholder => "-10";
        private string MaxMaxGradePlaceholder => "30+";

        private ScrollView scrollView;
        private MinMaxSlider distanceSlider;
        private IntegerFieldContainer distanceMinField;
        private IntegerFieldContainer distanceMaxField;
        private MinMaxSlider elevationSlider;
        private IntegerFieldContainer elevationMinField;
        private IntegerFieldContainer elevationMaxField;
        /// <summary>
        /// Grade header, label and icon belong to the collapsible grade section that
        /// ExpandGradeSection opens and closes as a whole.
        /// </summary>
        private VisualElement gradeSectionHeader;
        private Label gradeSectionExpandLabel;
        private VisualElement gradeSectionExpandIcon;
        private VisualElement avgGradeSubSection;
        private MinMaxSlider avgGradeSlider;
        private IntegerFieldContainer avgGradeMinField;
        private IntegerFieldContainer avgGradeMaxField;
        private VisualElement maxGradeSubSection;
        private MinMaxSlider maxGradeSlider;
        private IntegerFieldContainer maxGradeMinField;
        private IntegerFieldContainer maxGradeMaxField;
        private VisualElement categories;
        /// <summary>
        /// Cloned once per tag group by PopulateTags; the original element in the markup serves
        /// only as the template source.
        /// </summary>
        private VisualTreeAsset categoryItemTemplate;
        /// <summary>
        /// Both are assigned only when a tag group with TerrainCategorySlug exists, so they stay
        /// null otherwise and UpdateTerrainTags guards them.
        /// </summary>
        private VisualElement terrainCategoryButtons;
        private VisualElement terrainCategoryUnavailableMessage;
        private Toggle includeCommunityToggle;
        private Toggle includeNonArToggle;
        private TextFieldContainer countryField;
        private VisualElement countrySelected;
        private VisualElement countryResults;
        private Label countryNoResults;
        private Label countryMoreChars;
        private Button countryClearButton;
        private SearchFilterButton authorFriends;
        private SearchFilterButton authorMe;
        private TextFieldContainer authorField;
        private VisualElement authorSelected;
        private VisualElement authorResults;
        private Label authorNoResults;
        private Label authorMoreChars;
        private Button authorClearButton;
        private Button closeButton;
        private Button applyButton;
        private Button clearButton;
        /// <summary>
        /// Built in PopulateTags. UpdateTags and UpdateTerrainCategoryAvailability both read it,
        /// which is why the Clear button and ascent handlers rely on Init having run.
        /// </summary>
        private TagCategories tags;

        /// <summary>
        /// Latest search results, kept so that a toggle, a clear or an Init can redraw the result
        /// lists without searching again. The country value starts null, which UpdateCountry treats
        /// as no results. The author value starts in State.None, so the no-results label stays
        /// hidden before any search has finished.
        /// </summary>
        private IReadOnlyList<CountryIso3166> lastCountrySearchResult = null;
        private RouteSearchFiltersController.AuthorSearchResults lastAuthorSearchResult = new RouteSearchFiltersController.AuthorSearchResults(RouteSearchFiltersController.AuthorSearchResults.State.None);

        /// <summary>
        /// Stores the new component in the field and also returns it to the base class.
        /// </summary>
        protected override UitkScreenController CreateController()
        {
            return controller = gameObject.AddComponent<RouteSearchFiltersController>();
        }

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
        }

        /// <summary>
        /// Looks up every widget by name with AssertQ, then wires the handlers. Distance and
        /// elevation sliders are given limits 0..1 because they work in a relative position that
        /// handlers convert. Grade sliders get the percent ranges directly, so their values need
        /// only rounding.
        /// </summary>
        protected override void LoadViews()
        {
            base.LoadViews();
            scrollView = root.AssertQ<ScrollView>();
            VisualElement distanceSection = root.AssertQ("DistanceSection");
            distanceSlider = distanceSection.AssertQ<MinMaxSlider>("Slider");
            distanceMinField = new IntegerFieldContainer(distanceSection.AssertQ("MinContainer"));
            distanceMaxField = new IntegerFieldContainer(distanceSection.AssertQ("MaxContainer"));

            VisualElement elevationSection = root.AssertQ("ElevationSection");
            elevationSlider = elevationSection.AssertQ<MinMaxSlider>("Slider");
            elevationMinField = new IntegerFieldContainer(elevationSection.AssertQ("MinContainer"));
            elevationMaxField = new IntegerFieldContainer(elevationSection.AssertQ("MaxContainer"));

            VisualElement gradeSection = root.AssertQ("GradeSection");
            gradeSectionHeader = gradeSection.AssertQ("Header");
            gradeSectionExpandLabel = gradeSectionHeader.AssertQ<Label>("ExpandLabel");
            gradeSectionExpandIcon = gradeSectionHeader.AssertQ("ExpandIcon");
            avgGradeSubSection = gradeSection.AssertQ("Average");
            avgGradeSlider = avgGradeSubSection.AssertQ<MinMaxSlider>("Slider");
            avgGradeMinField = new IntegerFieldContainer(avgGradeSubSection.AssertQ("MinContainer"));
            avgGradeMaxField = new IntegerFieldContainer(avgGradeSubSection.AssertQ("MaxContainer"));
            maxGradeSubSection = gradeSection.AssertQ("Maximum");
            maxGradeSlider = maxGradeSubSection.AssertQ<MinMaxSlider>("Slider");
            maxGradeMinField = new IntegerFieldContainer(maxGradeSubSection.AssertQ("MinContainer"));
            maxGradeMaxField = new IntegerFieldContainer(maxGradeSubSection.AssertQ("MaxContainer"));

            VisualElement categoriesSection = root.AssertQ("CategoriesSection");
            categories = categoriesSection.AssertQ("Categories");
            // The Category element is not shown as is; only its template is taken here for
            // cloning.
            categoryItemTemplate = categoriesSection.AssertQ("Category").GetTemplate();

            VisualElement optionsSection = root.AssertQ("OptionsSection");
            includeCommunityToggle = optionsSection.AssertQ("IncludeCommunity").AssertQ<Toggle>();
            includeNonArToggle = optionsSection.AssertQ("IncludeNonAr").AssertQ<Toggle>();

            VisualElement countrySection = root.AssertQ("CountrySection");
            countryField = new TextFieldContainer(countrySection.AssertQ("SearchContainer"));
            countrySelected = countrySection.AssertQ("Selected");
            countryResults = countrySection.AssertQ("Results");
            countryNoResults = countrySection.AssertQ<Label>("NoResults");
            countryMoreChars = countrySection.AssertQ<Label>("MoreChars");
            countryClearButton = countrySection.AssertQ<Button>("ClearButton");

            VisualElement authorSection = root.AssertQ("AuthorSection");
            authorFriends = new SearchFilterButton(authorSection.AssertQ<Button>("FriendsButton"));
            authorMe = new SearchFilterButton(authorSection.AssertQ<Button>("MeButton"));
            authorField = new TextFieldContainer(authorSection.AssertQ("SearchContainer"));
            authorSelected = authorSection.AssertQ("Selected");
            authorResults = authorSection.AssertQ("Results");
            authorNoResults = authorSection.AssertQ<Label>("NoResults");
            authorMoreChars = authorSection.AssertQ<Label>("MoreChars");
            authorClearButton = authorSection.AssertQ<Button>("ClearButton");

            VisualElement clickBackground = root.AssertQ("ClickBackground");
            closeButton = root.AssertQ<Button>("CloseButton");

            VisualElement buttonsSection = root.AssertQ("ButtonsSection");
            applyButton = buttonsSection.AssertQ<Button>("Apply");
            clearButton = buttonsSection.AssertQ<Button>("Clear");

            // The grade section starts collapsed here. Init reopens it when the incoming filter
            // already sets a slope bound.
            ExpandGradeSection(false);
            gradeSectionHeader.Clicked(() => ExpandGradeSection());

            // Unit labels are set once from UnitSystem. The fields display converted user values,
            // while Filter always stores data units.
            string distanceUnit = FilterDataConvertor.GetDistanceUnit(UnitSystem);
            distanceMinField.Root.AssertQ<Label>("Unit").text = distanceUnit;
            distanceMaxField.Root.AssertQ<Label>("Unit").text = distanceUnit;
            distanceMinField.PlaceholderText = MinDistancePlaceholder;
            distanceMaxField.PlaceholderText = MaxDistancePlaceholder;
            // Position 0 stands for the low end of DistanceRange and 1 for the high end.
            // DistanceSliderChanged and UpdateValues convert between this fraction and data units.
            distanceSlider.lowLimit = 0;
            distanceSlider.highLimit = 1;
            distanceSlider.RegisterValueChangedCallback(DistanceSliderChanged);
            distanceSlider.HandleNavigationFocus();
            distanceMinField.OnChanged = DistanceMinFieldChanged;
            distanceMaxField.OnChanged = DistanceMaxFieldChanged;

            string elevationUnit = FilterDataConvertor.GetAscendedUnit(UnitSystem);
            elevationMinField.Root.AssertQ<Label>("Unit").text = elevationUnit;
            elevationMaxField.Root.AssertQ<Label>("Unit").text = elevationUnit;
            elevationMinField.PlaceholderText = MinElevationPlaceholder;
            elevationMaxField.PlaceholderText = MaxElevationPlaceholder;
            elevationSlider.lowLimit = 0;
            elevationSlider.highLimit = 1;
            elevationSlider.RegisterValueChangedCallback(ElevationSliderChanged);
            elevationSlider.HandleNavigationFocus();
            elevationMinField.OnChanged = ElevationMinFieldChanged;
            elevationMaxField.OnChanged = ElevationMaxFieldChanged;

            avgGradeMinField.PlaceholderText = MinAvgGradePlaceholder;
            avgGradeMaxField.PlaceholderText = MaxAvgGradePlaceholder;
            // Slider values here are grade percents as they stand, from -15 to 25 for the average
            // and from -10 to 30 for the maximum.
            avgGradeSlider.lowLimit = AvgGradeRange.Item1;
            avgGradeSlider.highLimit = AvgGradeRange.Item2;
            avgGradeSlider.RegisterValueChangedCallback(AvgGradeSliderChanged);
            avgGradeSlider.HandleNavigationFocus();
            avgGradeMinField.OnChanged = AvgGradeMinFieldChanged;
            avgGradeMaxField.OnChanged = AvgGradeMaxFieldChanged;
            maxGradeMinField.PlaceholderText = MinMaxGradePlaceholder;
            maxGradeMaxField.PlaceholderText = MaxMaxGradePlaceholder;
            maxGradeSlider.lowLimit = MaxGradeRange.Item1;
            maxGradeSlider.highLimit = MaxGradeRange.Item2;
            maxGradeSlider.RegisterValueChangedCallback(MaxGradeSliderChanged);
            maxGradeSlider.HandleNavigationFocus();
            maxGradeMinField.OnChanged = MaxGradeMinFieldChanged;
            maxGradeMaxField.OnChanged = MaxGradeMaxFieldChanged;

            includeCommunityToggle.Toggled(SetCommunityRoutes, "includecommunity");
            includeNonArToggle.Toggled(SetNonArRoutes, "includenonar");

            // Each change of the country text is handed to the controller. Results arrive later
            // through CountrySearchResults.
            countryField.RegisterValueChangedCallback(evt => controller.SearchCountries(evt.newValue));
            countryField.PlaceholderText = I18n.Get("SearchHomeTabCountriesFieldPlaceholder");
            // Empties the search text and returns focus to the field so typing can continue.
            countryClearButton.Clicked(() =>
            {
                countryField.Text = string.Empty;
                Focus(countryField.Root);
            });
            countryMoreChars.SetDisplay(false);
            countryClearButton.SetDisplay(false);

            authorField.RegisterValueChangedCallback(OnAuthorFieldChanged);
            authorField.PlaceholderText = I18n.Get("SearchHomeTabAuthorsFieldPlaceholder");
            // Only the new selection flag is used; the sender argument is ignored.
            authorFriends.SelectionChanged = (_, selected) => SetAuthorFriends(selected);
            authorMe.SelectionChanged = (_, selected) => SetAuthorMe(selected);
            authorClearButton.Clicked(() =>
            {
                authorField.Text = string.Empty;
                Focus(authorField.Root);
            });
            authorMoreChars.SetDisplay(false);
            authorClearButton.SetDisplay(false);

            // Tapping outside the panel and the close button both close without raising
            // FilterApplied, as does OnEscape below.
            clickBackground.Clicked(Close);
            closeButton.Clicked(Close);
            // Close runs first, then FilterApplied receives the controller's filter object itself,
            // not a further copy.
            applyButton.Clicked(() =>
            {
                Close();
                FilterApplied?.Invoke(Filter);
            }, "applyfilters");
            // Resets through the controller, then redraws every widget from the reset filter. The
            // cached search results are kept and drawn again.
            clearButton.Clicked(() =>
            {
                controller.ResetFilter();
                UpdateValues();
            }, "clearfilters");
        }

        public override void OnEscape()
        {
            Close();
        }

        /// <summary>
        /// All edits read and write this object. Init replaces it with what CopyWith returns.
        /// </summary>
        private RouteFilterData Filter => controller.Filter;

        /// <summary>
        /// Raised only by the Apply button.
        /// </summary>
        public Action<RouteFilterData> FilterApplied { get; set; }

        /// <summary>
        /// Order matters. userProfileManager is fetched first because UpdateValues builds author
        /// buttons with it. Edits apply to the object CopyWith returns. PopulateTags must come
        /// before UpdateValues, which reads the tag buttons. ReScan runs last, once all dynamic
        /// buttons exist.
        /// </summary>
        public void Init(RouteFilterData filterState, IReadOnlyList<RouteTagGroupData> tags)
        {
            userProfileManager = IoC.Get<IUserProfileManager>();
            controller.Filter = filterState.CopyWith();
            PopulateTags(tags);
            UpdateValues();
            ExpandGradeSection(Filter.AffectsSlope);
            ReScan();
        }

        /// <summary>
        /// Caches the result and rebuilds both country lists. Results already in Filter.Countries
        /// are left out of the results list.
        /// </summary>
        public void CountrySearchResults(IReadOnlyList<CountryIso3166> searchResult)
        {
            lastCountrySearchResult = searchResult;
            UpdateCountry(Filter.Countries, lastCountrySearchResult);
        }

        /// <summary>
        /// Caches the result and rebuilds the author lists. Passing no author to focus means focus
        /// stays where it was unless something else moves it.
        /// </summary>
        public void AuthorSearchResults(RouteSearchFiltersController.AuthorSearchResults searchResult)
        {
            lastAuthorSearchResult = searchResult;
            UpdateAuthors(Filter.Authors, Filter.CreatedByFriends, Filter.CreatedByMe, lastAuthorSearchResult);
        }

        /// <summary>
        /// Pushes every part of Filter into the widgets without raising change callbacks, so no
        /// handler rewrites the filter while it is being displayed. A null bound puts the slider
        /// thumb at its end of the range and leaves the field empty to show its placeholder. For
        /// example, Distance (null, 20000) puts the low thumb at the fraction for 0 and the high
        /// thumb at the fraction for 20000, and fills only the max field.
        /// </summary>
        private void UpdateValues()
        {
            distanceSlider.SetValueWithoutNotify(new Vector2(FilterDataConvertor.ConvertToRelative(DistanceRange.Item1, DistanceRange.Item2, Filter.Distance.Item1 ?? DistanceRange.Item1), FilterDataConvertor.ConvertToRelative(DistanceRange.Item1, DistanceRange.Item2, Filter.Distance.Item2 ?? DistanceRange.Item2)));
            distanceMinField.SetValueWithoutNotify(Filter.Distance.Item1.HasValue ? FilterDataConvertor.ConvertDistanceToUser(Filter.Distance.Item1.Value, UnitSystem) : null);
            distanceMaxField.SetValueWithoutNotify(Filter.Distance.Item2.HasValue ? FilterDataConvertor.ConvertDistanceToUser(Filter.Distance.Item2.Value, UnitSystem) : null);

            // Elevation positions come through AscendedSliderMapping, and a null bound uses its
            // first or last entry.
            elevationSlider.SetValueWithoutNotify(new Vector2(FilterDataConvertor.ConvertToRelative(AscendedSliderMapping, Filter.Ascended.Item1 ?? AscendedSliderMapping[0]), FilterDataConvertor.ConvertToRelative(AscendedSliderMapping, Filter.Ascended.Item2 is { } maxAscended ? maxAscended : AscendedSliderMapping[^1])));
            elevationMinField.SetValueWithoutNotify(Filter.Ascended.Item1.HasValue ? FilterDataConvertor.ConvertAscendedToUser(Filter.Ascended.Item1.Value, UnitSystem) : null);
            elevationMaxField.SetValueWithoutNotify(Filter.Ascended.Item2.HasValue ? FilterDataConvertor.ConvertAscendedToUser(Filter.Ascended.Item2.Value, UnitSystem) : null);

            // Grade bounds go into the slider unconverted, since the slider works in percent.
            avgGradeSlider.SetValueWithoutNotify(new Vector2(Filter.AvgSlope.Item1 ?? AvgGradeRange.Item1, Filter.AvgSlope.Item2 ?? AvgGradeRange.Item2));
            avgGradeMinField.SetValueWithoutNotify(Filter.AvgSlope.Item1.HasValue ? Filter.AvgSlope.Item1.Value : null);
            avgGradeMaxField.SetValueWithoutNotify(Filter.AvgSlope.Item2.HasValue ? Filter.AvgSlope.Item2.Value : null);
            maxGradeSlider.SetValueWithoutNotify(new Vector2(Filter.MaxSlope.Item1 ?? MaxGradeRange.Item1, Filter.MaxSlope.Item2 ?? MaxGradeRange.Item2));
            maxGradeMinField.SetValueWithoutNotify(Filter.MaxSlope.Item1.HasValue ? Filter.MaxSlope.Item1.Value : null);
            maxGradeMaxField.SetValueWithoutNotify(Filter.MaxSlope.Item2.HasValue ? Filter.MaxSlope.Item2.Value : null);

            // Terrain visibility follows the same flag that UpdateTerrainCategoryAvailability
            // checks after an ascent change.
            UpdateTags(Filter.SelectedTags);
            UpdateTerrainTags(!Filter.ShouldDisableTerrainTags);
            includeCommunityToggle.SetValueWithoutNotify(Filter.IncludeCommunityRoutes);
            includeNonArToggle.SetValueWithoutNotify(Filter.IncludeNonArRoutes);
            UpdateCountry(Filter.Countries, lastCountrySearchResult);
            UpdateAuthors(Filter.Authors, Filter.CreatedByFriends, Filter.CreatedByMe, lastAuthorSearchResult);
        }

        /// <summary>
        /// Rebuilds the category list from scratch: one cloned template per tag group, its tag
        /// buttons in order, then its expand button appended last. Each tag button toggles its own
        /// slug in Filter.SelectedTags. The buttons container of the terrain group is kept for
        /// later showing and hiding.
        /// </summary>
        private void PopulateTags(IReadOnlyList<RouteTagGroupData> tagData)
        {
            categories.Clear();
            tags = new TagCategories(tagData);

            foreach ((string categorySlug, string categoryTranslation, List<SearchFilterButton> buttons, SearchFilterButton toggleButton) in tags.Categories)
            {
                TemplateContainer instance = categoryItemTemplate.CloneTree();
                instance.AssertQ<Label>("Title").text = categoryTranslation;
                VisualElement buttonsContainer = instance.AssertQ("Buttons");
                // Removes whatever children the template ships with before the real buttons are
                // added.
                buttonsContainer.Clear();
                foreach (SearchFilterButton button in buttons)
                {
                    button.SelectionChanged = (_, _) => ToggleTag(button);
                    buttonsContainer.Add(button.Root);
                }

                buttonsContainer.Add(toggleButton.Root);
                categories.Add(instance);

                // If several groups share the terrain slug, the last one processed is the one
                // kept.
                if (categorySlug == TerrainCategorySlug)
                {
                    terrainCategoryButtons = buttonsContainer;
                    terrainCategoryUnavailableMessage = instance.AssertQ("UnavailableMessage");
                }
            }
        }

        /// <summary>
        /// Sets each tag button's selection from the filter and collapses long groups behind their
        /// expand button. It runs on Init and after Clear, so every call starts by showing all
        /// buttons again, and a collapse from an earlier call does not linger on buttons whose
        /// selection has since changed.
        /// </summary>
        private void UpdateTags(List<string> selectedTags)
        {
            foreach ((string _, string _, List<SearchFilterButton> categoryButtons, SearchFilterButton toggleButton) in tags.Categories)
            {
                categoryButtons.ForEach(x => x.Selected = selectedTags.Contains(x.Slug));
                categoryButtons.ForEach(x => x.SetDisplay(true));
                // Groups with fewer than 6 buttons always show everything. Otherwise about 5 stay
                // visible: all selected ones plus enough unselected ones to make 5. For example, 8
                // buttons with 2 selected leave 6 unselected; Skip(3) keeps 3 of them and hides 3,
                // labelled "+3". With 5 or more selected, Skip gets zero or a negative count and
                // every unselected button is hidden.
                if (categoryButtons.Count >= 6)
                {
                    int visibleSelectedCount = categoryButtons.Count(x => x.Selected);
                    List<SearchFilterButton> potentiallyHidden = categoryButtons.Where(x => !x.Selected).Skip(5 - visibleSelectedCount).ToList();
                    // Hiding a single button would only swap it for a "+1" button, so at least two
                    // must be hidden before the group collapses.
                    if (potentiallyHidden.Count > 1)
                    {
                        potentiallyHidden.ForEach(x => x.SetDisplay(false));
                        toggleButton.SetDisplay(true);
                        toggleButton.Text = $"+{potentiallyHidden.Count}";
                        // The handler is replaced on each call and captures this call's hidden
                        // list. Expanding shows that list, focuses its first button and hides the
                        // expand button itself.
                        toggleButton.SelectionChanged = (_, _) =>
                        {
                            potentiallyHidden.ForEach(x => x.SetDisplay(true));
                            Focus(potentiallyHidden.First().Root);
                            toggleButton.SetDisplay(false);
                        };
                    }
                }
            }
        }

        /// <summary>
        /// The null-conditional calls cover the case where no terrain group was found in
        /// PopulateTags.
        /// </summary>
        private void UpdateTerrainTags(bool terrainTagsEnabled)
        {
            terrainCategoryButtons?.SetDisplay(terrainTagsEnabled);
            terrainCategoryUnavailableMessage?.SetDisplay(!terrainTagsEnabled);
        }

        /// <summary>
        /// When the filter now disallows terrain tags, each selected terrain button is deselected
        /// through ToggleTag, so its slug also leaves Filter.SelectedTags. The buttons are then
        /// swapped for the unavailable message. When no terrain group exists, FirstOrDefault on the
        /// tuple list yields a default tuple whose list is null, hence the empty-list fallback.
        /// </summary>
        private void UpdateTerrainCategoryAvailability()
        {
            bool shouldDisableTerrainTags = Filter.ShouldDisableTerrainTags;
            if (shouldDisableTerrainTags)
            {
                List<SearchFilterButton> terrainCategoryButtons = tags.Categories.FirstOrDefault(x => x.Item1 == TerrainCategorySlug).Item3 ?? new List<SearchFilterButton>();
                foreach (SearchFilterButton button in terrainCategoryButtons)
                {
                    if (button.Selected)
                    {
                        ToggleTag(button);
                    }
                }
            }

            UpdateTerrainTags(!shouldDisableTerrainTags);
        }

        /// <summary>
        /// Rebuilds both country lists from scratch on every call. Selected countries come first,
        /// each as a pre-selected button that removes itself when clicked. Search results follow,
        /// minus any already selected, matched by TwoLetterCode. toFocus names a country whose new
        /// button gets focus, so after a toggle the focus follows the country that just moved
        /// between the two lists.
        /// </summary>
        private void UpdateCountry(List<CountryIso3166> selectedCountries, IReadOnlyList<CountryIso3166> searchResults, CountryIso3166 toFocus = null)
        {
            countrySelected.Clear();
            countryResults.Clear();
            SearchFilterButton focusButton = null;

            // The text is trimmed for the message checks. Two or more characters with no results
            // shows the no-results label, and exactly one character shows the need-more-characters
            // hint. The clear button follows the untrimmed text, so whitespace alone still shows
            // it.
            string inputString = countryField.Text.Trim();

            countryNoResults.SetDisplay(inputString.Length >= 2 && (searchResults == null || searchResults.Count == 0));
            countryMoreChars.SetDisplay(0 < inputString.Length && inputString.Length < 2);
            countryClearButton.SetDisplay(countryField.Text.Length > 0);

            foreach (CountryIso3166 country in selectedCountries)
            {
                SearchFilterButton button = new SearchFilterButton($"country-{country.TwoLetterCode}", country.Translate(), $"country-{country.TwoLetterCode}", country.CreateSprite());
                button.Selected = true;
                button.Root.Clicked(() => ToggleCountry(country));
                countrySelected.Add(button.ButtonElement);
                if (country.TwoLetterCode == toFocus?.TwoLetterCode)
                {
                    focusButton = button;
                }
            }

            // The selected list is hidden when empty, so the section shrinks to the field alone.
            countrySelected.SetDisplay(selectedCountries.Count > 0);

            // With no results, the method stops here, and the scroll, ReScan and focus steps below
            // are skipped.
            if (searchResults == null || searchResults.Count == 0)
            {
                return;
            }

            List<CountryIso3166> filteredSearchResults = searchResults.Where(x => !selectedCountries.Any(c => c.TwoLetterCode == x.TwoLetterCode)).ToList();
            var resultButtons = new List<SearchFilterButton>();
            foreach (CountryIso3166 country in filteredSearchResults)
            {
                SearchFilterButton button = new SearchFilterButton($"country-{country.TwoLetterCode}", country.Translate(), $"country-{country.TwoLetterCode}", country.CreateSprite());
                button.SelectionChanged = (_, _) => ToggleCountry(country);
                countryResults.Add(button.ButtonElement);
                resultButtons.Add(button);
                if (country.TwoLetterCode == toFocus?.TwoLetterCode)
                {
                    focusButton = button;
                }
            }

            countryResults.SetDisplay(filteredSearchResults.Count > 0);

            // With more than 4 results, the first 3 stay and the rest hide behind an expand button
            // labelled with the hidden count, since Count - 4 + 1 equals Count - 3. For example, 7
            // results show 3 plus "+4". Expanding shows them, focuses the first revealed one and
            // hides itself.
            if (filteredSearchResults.Count > MaxCountriesToShow)
            {
                var buttonsToHide = resultButtons.Skip(3).ToList();
                buttonsToHide.ForEach(x => x.SetDisplay(false));
                SearchFilterButton expandButton = new SearchFilterButton("expand", $"+{filteredSearchResults.Count - MaxCountriesToShow + 1}");
                expandButton.SelectionChanged = (_, _) =>
                {
                    buttonsToHide.ForEach(x => x.SetDisplay(true));
                    Focus(buttonsToHide.First().ButtonElement);
                    expandButton.SetDisplay(false);
                };

                countryResults.Add(expandButton.ButtonElement);
            }

            // Scrolls the result list into view with a margin of 100 on each axis, then calls
            // ReScan before moving focus to the requested button.
            scrollView.ScrollToWithMargin(countryResults, Vector2.one * 100, Vector2.zero);
            ReScan();
            if (focusButton != null)
            {
                Focus(focusButton.ButtonElement);
            }
        }

        /// <summary>
        /// Shows the hint for one or two trimmed characters, a threshold of 3 where the country
        /// field uses 2. The trimmed term is what the controller searches, while the clear button
        /// follows the raw text.
        /// </summary>
        private void OnAuthorFieldChanged(ChangeEvent<string> evt)
        {
            string searchTerm = evt.newValue.Trim();
            authorMoreChars.SetDisplay(0 < searchTerm.Length && searchTerm.Length < 3);
            authorClearButton.SetDisplay(evt.newValue.Length > 0);
            controller.SearchAuthors(searchTerm);
        }

        /// <summary>
        /// Same rebuild pattern as UpdateCountry, keyed by the author's uid string. Selected
        /// authors are built from the uid and userProfileManager, and results from their profile
        /// object; results already selected are dropped. It also syncs the Friends and Me buttons.
        /// The no-results label shows only when the state is ResultsReady with zero results, so
        /// State.None or any other state keeps it hidden.
        /// </summary>
        private void UpdateAuthors(List<string> selectedAuthors, bool createdByFriends, bool createdByMe, RouteSearchFiltersController.AuthorSearchResults searchResults, string toFocus = null)
        {
            authorFriends.Selected = createdByFriends;
            authorMe.Selected = createdByMe;
            authorSelected.Clear();
            authorResults.Clear();

            authorNoResults.SetDisplay(searchResults.Count == 0 && searchResults.ResultState == RouteSearchFiltersController.AuthorSearchResults.State.ResultsReady);

            AuthorFilterButton focusButton = null;
            foreach (string author in selectedAuthors)
            {
                AuthorFilterButton button = new AuthorFilterButton(author, userProfileManager);
                button.Selected = true;
                button.SelectionChanged = (_, _) => ToggleAuthor(author);
                authorSelected.Add(button.ButtonElement);
                if (author == toFocus)
                {
                    focusButton = button;
                }
            }

            authorSelected.SetDisplay(selectedAuthors.Count > 0);

            if (searchResults == null || searchResults.Count == 0)
            {
                return;
            }

            // An author counts as selected when its FirebaseUid is in Filter.Authors, the same
            // string ToggleAuthor adds.
            List<IPublicUserProfile> filteredSearchResults = searchResults.Where(x => !selectedAuthors.Contains(x.FirebaseUid)).ToList();
            var resultButtons = new List<AuthorFilterButton>();
            foreach (IPublicUserProfile author in filteredSearchResults)
            {
                AuthorFilterButton button = new AuthorFilterButton(author);
                button.SelectionChanged = (_, _) => ToggleAuthor(author.FirebaseUid);
                authorResults.Add(button.ButtonElement);
                resultButtons.Add(button);
                if (author.FirebaseUid == toFocus)
                {
                    focusButton = button;
                }
            }

            authorResults.SetDisplay(filteredSearchResults.Count > 0);

            // Same arithmetic as countries with a limit of 6: more than 6 results shows 5 plus an
            // expand button labelled with Count - 5. For example, 9 results show 5 plus "+4".
            if (filteredSearchResults.Count > MaxAuthorsToShow)
            {
                var buttonsToHide = resultButtons.Skip(5).ToList();
                buttonsToHide.ForEach(x => x.SetDisplay(false));
                SearchFilterButton expandButton = new SearchFilterButton("expand", $"+{filteredSearchResults.Count - MaxAuthorsToShow + 1}");
                expandButton.SelectionChanged = (_, _) =>
                {
                    buttonsToHide.ForEach(x => x.SetDisplay(true));
                    Focus(buttonsToHide.First().ButtonElement);
                    expandButton.SetDisplay(false);
                };

                authorResults.Add(expandButton.ButtonElement);
            }

            // Unlike the country list, the scroll is deferred by 100 ms through the element's
            // scheduler, then ReScan and focus follow at once.
            authorResults.schedule.Execute(() => scrollView.ScrollToWithMargin(authorResults, Vector2.one * 100, Vector2.zero)).ExecuteLater(100);
            ReScan();
            if (focusButton != null)
            {
                Focus(focusButton.ButtonElement);
            }
        }

        /// <summary>
        /// Also called when author filters are chosen, so it updates the toggle without notifying,
        /// which keeps its Toggled handler from running again.
        /// </summary>
        private void SetCommunityRoutes(bool enable)
        {
            Filter.IncludeCommunityRoutes = enable;
            includeCommunityToggle.SetValueWithoutNotify(enable);
        }

        private void SetNonArRoutes(bool enable)
        {
            Filter.IncludeNonArRoutes = enable;
            includeNonArToggle.SetValueWithoutNotify(enable);
        }

        /// <summary>
        /// Selecting Friends also turns community routes on. Deselecting leaves that option as it
        /// is. SetAuthorMe below follows the same rule.
        /// </summary>
        private void SetAuthorFriends(bool selected)
        {
            Filter.CreatedByFriends = selected;
            if (selected)
            {
                SetCommunityRoutes(true);
            }

            authorFriends.Selected = selected;
        }

        private void SetAuthorMe(bool selected)
        {
            Filter.CreatedByMe = selected;
            if (selected)
            {
                SetCommunityRoutes(true);
            }

            authorMe.Selected = selected;
        }

        /// <summary>
        /// Loads a sprite from Resources under a fixed folder, named by the tag slug. An empty or
        /// null slug returns null before any load. Resources.Load also gives null when no such
        /// asset exists.
        /// </summary>
        public static Sprite TryGetAutoIcon(string filterTag)
        {
            string iconPath = $"Images/Design3/Filtering/TagIcons/{filterTag}";
            if (string.IsNullOrEmpty(filterTag))
            {
                return null;
            }

            return Resources.Load<Sprite>(iconPath);
        }

        /// <summary>
        /// The button's own state, not the list contents, decides whether the slug is added or
        /// removed.
        /// </summary>
        private void ToggleTag(SearchFilterButton button)
        {
            button.Selected = !button.Selected;
            if (button.Selected)
            {
                Filter.SelectedTags.Add(button.Slug);
            }
            else
            {
                Filter.SelectedTags.Remove(button.Slug);
            }
        }

        /// <summary>
        /// Membership is checked by TwoLetterCode rather than by reference, so a search result with
        /// the same code as a selected entry removes it. The redraw passes the country along so its
        /// new button keeps focus.
        /// </summary>
        private void ToggleCountry(CountryIso3166 country)
        {
            if (Filter.Countries.Any(x => x.TwoLetterCode == country.TwoLetterCode))
            {
                Filter.Countries.RemoveAll(x => x.TwoLetterCode == country.TwoLetterCode);
            }
            else
            {
                Filter.Countries.Add(country);
            }

            UpdateCountry(Filter.Countries, lastCountrySearchResult, country);
        }

        /// <summary>
        /// Adding the first author also turns community routes on, while removing one never changes
        /// that option. The redraw focuses the toggled author's new button in whichever list it now
        /// sits.
        /// </summary>
        private void ToggleAuthor(string author)
        {
            if (Filter.Authors.Contains(author))
            {
                Filter.Authors.Remove(author);
            }
            else
            {
                Filter.Authors.Add(author);
                if (Filter.Authors.Count == 1)
                {
                    SetCommunityRoutes(true);
                }
            }

            UpdateAuthors(Filter.Authors, Filter.CreatedByFriends, Filter.CreatedByMe, lastAuthorSearchResult, author);
        }

        /// <summary>
        /// Converts both thumbs from the 0..1 fraction back to data units, rounding halves away
        /// from zero. A thumb at or past its end clears that bound to null and empties its field.
        /// For example, x = 0 gives 0, which is not above 0, so the minimum becomes null; y = 1
        /// gives 150000, so the maximum becomes null. The bounds are written one after the other,
        /// so the second write keeps the first's new value.
        /// </summary>
        private void DistanceSliderChanged(ChangeEvent<Vector2> evt)
        {
            int min = (int)Math.Round(FilterDataConvertor.ConvertFromRelative(DistanceRange.Item1, DistanceRange.Item2, evt.newValue.x), MidpointRounding.AwayFromZero);
            int max = (int)Math.Round(FilterDataConvertor.ConvertFromRelative(DistanceRange.Item1, DistanceRange.Item2, evt.newValue.y), MidpointRounding.AwayFromZero);
            if (min <= DistanceRange.Item1)
            {
                Filter.Distance = (null, Filter.Distance.Item2);
                distanceMinField.SetValueWithoutNotify(null);
            }
            else
            {
                Filter.Distance = (min, Filter.Distance.Item2);
                distanceMinField.SetValueWithoutNotify(FilterDataConvertor.ConvertDistanceToUser(min, UnitSystem));
            }

            if (max >= DistanceRange.Item2)
            {
                Filter.Distance = (Filter.Distance.Item1, null);
                distanceMaxField.SetValueWithoutNotify(null);
            }
            else
            {
                Filter.Distance = (Filter.Distance.Item1, max);
                distanceMaxField.SetValueWithoutNotify(FilterDataConvertor.ConvertDistanceToUser(max, UnitSystem));
            }
        }

        /// <summary>
        /// Typed values arrive in user units and are converted to data units first. Empty or
        /// negative input clears the minimum and moves the low thumb to 0. Otherwise the value is
        /// clamped between 0 and the current maximum, or 150000 when unbounded, and written back to
        /// both slider and field so the field shows the clamped value. For example, with a maximum
        /// of 20000, input converting to 30000 stores 20000.
        /// </summary>
        private void DistanceMinFieldChanged(int? newValue)
        {
            int? newMin = newValue == null ? null : FilterDataConvertor.ConvertDistanceToData(newValue.Value, UnitSystem);
            if (newMin == null || newMin < DistanceRange.Item1)
            {
                Filter.Distance = (null, Filter.Distance.Item2);
                distanceMinField.Value = null;
                distanceSlider.SetValueWithoutNotify(new Vector2(0, distanceSlider.value.y));
            }
            else
            {
                int min = Mathf.Clamp(newMin.Value, DistanceRange.Item1, Filter.Distance.Item2 ?? DistanceRange.Item2);
                Filter.Distance = (min, Filter.Distance.Item2);
                distanceSlider.SetValueWithoutNotify(new Vector2(FilterDataConvertor.ConvertToRelative(DistanceRange.Item1, DistanceRange.Item2, min), distanceSlider.value.y));
                distanceMinField.SetValueWithoutNotify(FilterDataConvertor.ConvertDistanceToUser(min, UnitSystem));
            }
        }

        /// <summary>
        /// Mirror of the minimum handler. Empty input or anything above 150000 clears the maximum
        /// and puts the high thumb at 1, so a value typed past the range means unbounded rather
        /// than the top of the range.
        /// </summary>
        private void DistanceMaxFieldChanged(int? newValue)
        {
            int? newMax = newValue == null ? null : FilterDataConvertor.ConvertDistanceToData(newValue.Value, UnitSystem);
            if (newMax == null || newMax > DistanceRange.Item2)
            {
                Filter.Distance = (Filter.Distance.Item1, null);
                distanceMaxField.Value = null;
                distanceSlider.SetValueWithoutNotify(new Vector2(distanceSlider.value.x, 1));
            }
            else
            {
                int max = Mathf.Clamp(newMax.Value, Filter.Distance.Item1 ?? DistanceRange.Item1, DistanceRange.Item2);
                Filter.Distance = (Filter.Distance.Item1, max);
                distanceSlider.SetValueWithoutNotify(new Vector2(distanceSlider.value.x, FilterDataConvertor.ConvertToRelative(DistanceRange.Item1, DistanceRange.Item2, max)));
                distanceMaxField.SetValueWithoutNotify(FilterDataConvertor.ConvertDistanceToUser(max, UnitSystem));
            }
        }

        /// <summary>
        /// Works like DistanceSliderChanged, but through AscendedSliderMapping, whose first and
        /// last entries act as the two ends. Every ascent change ends by checking terrain
        /// availability again.
        /// </summary>
        private void ElevationSliderChanged(ChangeEvent<Vector2> evt)
        {
            int min = FilterDataConvertor.ConvertFromRelative(AscendedSliderMapping, evt.newValue.x);
            int max = FilterDataConvertor.ConvertFromRelative(AscendedSliderMapping, evt.newValue.y);
            if (min <= AscendedSliderMapping[0])
            {
                Filter.Ascended = (null, Filter.Ascended.Item2);
                elevationMinField.SetValueWithoutNotify(null);
            }
            else
            {
                Filter.Ascended = (Mathf.RoundToInt(min), Filter.Ascended.Item2);
                elevationMinField.SetValueWithoutNotify(FilterDataConvertor.ConvertAscendedToUser(min, UnitSystem));
            }

            if (max >= AscendedSliderMapping[^1])
            {
                Filter.Ascended = (Filter.Ascended.Item1, null);
                elevationMaxField.SetValueWithoutNotify(null);
            }
            else
            {
                Filter.Ascended = (Filter.Ascended.Item1, Mathf.RoundToInt(max));
                elevationMaxField.SetValueWithoutNotify(FilterDataConvertor.ConvertAscendedToUser(max, UnitSystem));
            }

            UpdateTerrainCategoryAvailability();
        }

        /// <summary>
        /// Same clamp pattern as the distance minimum, using the mapping's first entry and the
        /// current maximum, or the mapping's last entry when unbounded. The terrain check runs on
        /// both paths, clearing included.
        /// </summary>
        private void ElevationMinFieldChanged(int? newValue)
        {
            int? newMin = newValue == null ? null : FilterDataConvertor.ConvertAscendedToData(newValue.Value, UnitSystem);
            if (newMin == null || newMin < AscendedSliderMapping[0])
            {
                Filter.Ascended = (null, Filter.Ascended.Item2);
                elevationMinField.Value = null;
                elevationSlider.SetValueWithoutNotify(new Vector2(0, elevationSlider.value.y));
            }
            else
            {
                int min = Mathf.Clamp(newMin.Value, AscendedSliderMapping[0], Filter.Ascended.Item2 == null ? AscendedSliderMapping[^1] : Filter.Ascended.Item2.Value);
                Filter.Ascended = (min, Filter.Ascended.Item2);
                elevationMinField.SetValueWithoutNotify(FilterDataConvertor.ConvertAscendedToUser(min, UnitSystem));
                elevationSlider.SetValueWithoutNotify(new Vector2(FilterDataConvertor.ConvertToRelative(AscendedSliderMapping, min), elevationSlider.value.y));
            }

            UpdateTerrainCategoryAvailability();
        }

        /// <summary>
        /// Input above the mapping's last entry, or no input, clears the maximum and moves the high
        /// thumb to 1. Otherwise the value is clamped between the current minimum, or the mapping's
        /// first entry, and the mapping's last entry.
        /// </summary>
        private void ElevationMaxFieldChanged(int? newValue)
        {
            int? newMax = newValue == null ? null : FilterDataConvertor.ConvertAscendedToData(newValue.Value, UnitSystem);
            if (newMax == null || newMax > AscendedSliderMapping[^1])
            {
                Filter.Ascended = (Filter.Ascended.Item1, null);
                elevationMaxField.Value = null;
                elevationSlider.SetValueWithoutNotify(new Vector2(elevationSlider.value.x, 1));
            }
            else
            {
                int max = Mathf.Clamp(newMax.Value, Filter.Ascended.Item1 ?? AscendedSliderMapping[0], AscendedSliderMapping[^1]);
                Filter.Ascended = (Filter.Ascended.Item1, max);
                elevationMaxField.SetValueWithoutNotify(FilterDataConvertor.ConvertAscendedToUser(max, UnitSystem));
                elevationSlider.SetValueWithoutNotify(new Vector2(elevationSlider.value.x, FilterDataConvertor.ConvertToRelative(AscendedSliderMapping, max)));
            }

            UpdateTerrainCategoryAvailability();
        }

        /// <summary>
        /// The slider already holds percent values, so only rounding is needed. A thumb at or
        /// beyond -15 or 25 clears that bound. For example, x = -2.5 rounds away from zero to -3
        /// and is stored, while x = -15 stores null.
        /// </summary>
        private void AvgGradeSliderChanged(ChangeEvent<Vector2> evt)
        {
            int min = (int)Math.Round(evt.newValue.x, MidpointRounding.AwayFromZero);
            int max = (int)Math.Round(evt.newValue.y, MidpointRounding.AwayFromZero);

            if (min <= AvgGradeRange.Item1)
            {
                Filter.AvgSlope = (null, Filter.AvgSlope.Item2);
                avgGradeMinField.SetValueWithoutNotify(null);
            }
            else
            {
                Filter.AvgSlope = (min, Filter.AvgSlope.Item2);
                avgGradeMinField.SetValueWithoutNotify(min);
            }

            if (max >= AvgGradeRange.Item2)
            {
                Filter.AvgSlope = (Filter.AvgSlope.Item1, null);
                avgGradeMaxField.SetValueWithoutNotify(null);
            }
            else
            {
                Filter.AvgSlope = (Filter.AvgSlope.Item1, max);
                avgGradeMaxField.SetValueWithoutNotify(max);
            }
        }

        /// <summary>
        /// Empty input or anything below -15 clears the minimum and moves the low thumb to -15.
        /// Otherwise the value is clamped to [-15, current max or 25]; for example, 10 with a
        /// maximum of 5 stores 5.
        /// </summary>
        private void AvgGradeMinFieldChanged(int? newValue)
        {
            int? newMin = newValue;
            if (newMin == null || newMin < AvgGradeRange.Item1)
            {
                Filter.AvgSlope = (null, Filter.AvgSlope.Item2);
                avgGradeSlider.SetValueWithoutNotify(new Vector2(AvgGradeRange.Item1, avgGradeSlider.value.y));
                avgGradeMinField.Value = null;
            }
            else
            {
                int min = Mathf.Clamp(newMin.Value, AvgGradeRange.Item1, Filter.AvgSlope.Item2 ?? AvgGradeRange.Item2);
                Filter.AvgSlope = (min, Filter.AvgSlope.Item2);
                avgGradeMinField.SetValueWithoutNotify(min);
                avgGradeSlider.SetValueWithoutNotify(new Vector2(min, avgGradeSlider.value.y));
            }
        }

        /// <summary>
        /// Empty input or anything above 25 clears the maximum and moves the high thumb to 25.
        /// Otherwise the value is clamped to [current min or -15, 25].
        /// </summary>
        private void AvgGradeMaxFieldChanged(int? newValue)
        {
            int? newMax = newValue;
            if (newMax == null || newMax > AvgGradeRange.Item2)
            {
                Filter.AvgSlope = (Filter.AvgSlope.Item1, null);
                avgGradeSlider.SetValueWithoutNotify(new Vector2(avgGradeSlider.value.x, AvgGradeRange.Item2));
                avgGradeMaxField.Value = null;
            }
            else
            {
                int max = Mathf.Clamp(newMax.Value, Filter.AvgSlope.Item1 ?? AvgGradeRange.Item1, AvgGradeRange.Item2);
                Filter.AvgSlope = (Filter.AvgSlope.Item1, max);
                avgGradeMaxField.SetValueWithoutNotify(max);
                avgGradeSlider.SetValueWithoutNotify(new Vector2(avgGradeSlider.value.x, max));
            }
        }

        /// <summary>
        /// Same rounding and end rules as the average grade slider, over -10..30.
        /// </summary>
        private void MaxGradeSliderChanged(ChangeEvent<Vector2> evt)
        {
            int min = (int)Math.Round(evt.newValue.x, MidpointRounding.AwayFromZero);
            int max = (int)Math.Round(evt.newValue.y, MidpointRounding.AwayFromZero);

            if (min <= MaxGradeRange.Item1)
            {
                Filter.MaxSlope = (null, Filter.MaxSlope.Item2);
                maxGradeMinField.SetValueWithoutNotify(null);
            }
            else
            {
                Filter.MaxSlope = (min, Filter.MaxSlope.Item2);
                maxGradeMinField.SetValueWithoutNotify(min);
            }

            if (max >= MaxGradeRange.Item2)
            {
                Filter.MaxSlope = (Filter.MaxSlope.Item1, null);
                maxGradeMaxField.SetValueWithoutNotify(null);
            }
            else
            {
                Filter.MaxSlope = (Filter.MaxSlope.Item1, max);
                maxGradeMaxField.SetValueWithoutNotify(max);
            }
        }

        /// <summary>
        /// Same rules as AvgGradeMinFieldChanged over -10..30. The clamped value is written back
        /// through Value instead of SetValueWithoutNotify.
        /// </summary>
        private void MaxGradeMinFieldChanged(int? newValue)
        {
            int? newMin = newValue;
            if (newMin == null || newMin < MaxGradeRange.Item1)
            {
                Filter.MaxSlope = (null, Filter.MaxSlope.Item2);
                maxGradeSlider.SetValueWithoutNotify(new Vector2(MaxGradeRange.Item1, maxGradeSlider.value.y));
                maxGradeMinField.Value = null;
            }
            else
            {
                int min = Mathf.Clamp(newMin.Value, MaxGradeRange.Item1, Filter.MaxSlope.Item2 ?? MaxGradeRange.Item2);
                Filter.MaxSlope = (min, Filter.MaxSlope.Item2);
                maxGradeMinField.Value = min;
                maxGradeSlider.SetValueWithoutNotify(new Vector2(min, maxGradeSlider.value.y));
            }
        }

        /// <summary>
        /// Empty input or anything above 30 clears the maximum. Otherwise the value is clamped to
        /// [current min or -10, 30] and written back to field and slider.
        /// </summary>
        private void MaxGradeMaxFieldChanged(int? newValue)
        {
            int? newMax = newValue;
            if (newMax == null || newMax > MaxGradeRange.Item2)
            {
                Filter.MaxSlope = (Filter.MaxSlope.Item1, null);
                maxGradeSlider.SetValueWithoutNotify(new Vector2(maxGradeSlider.value.x, MaxGradeRange.Item2));
                maxGradeMaxField.Value = null;
            }
            else
            {
                int max = Mathf.Clamp(newMax.Value, Filter.MaxSlope.Item1 ?? MaxGradeRange.Item1, MaxGradeRange.Item2);
                Filter.MaxSlope = (Filter.MaxSlope.Item1, max);
                maxGradeMaxField.Value = max;
                maxGradeSlider.SetValueWithoutNotify(new Vector2(maxGradeSlider.value.x, max));
            }
        }

        /// <summary>
        /// Wires directional navigation from top to bottom with wrap-around: Close leads down to
        /// the distance slider, and Apply, the default, leads down to Close. Where a neighbour may
        /// be hidden or empty, such as collapsed grade sub-sections and the selected and result
        /// lists, several targets are listed, nearest first. The dynamic tag, country and author
        /// buttons are collected with Query, so only the buttons present when this runs are wired.
        /// </summary>
        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = applyButton;

            // Distance Section
            distanceSlider.Navigation(navigationToSet).Down(distanceMinField).Up(closeButton);
            distanceMinField.Root.Navigation(navigationToSet).Up(distanceSlider).Right(distanceMaxField).Down(elevationSlider);
            distanceMaxField.Root.Navigation(navigationToSet).Up(distanceSlider).Left(distanceMinField).Down(elevationSlider);

            // Elevation Section
            elevationSlider.Navigation(navigationToSet).Up(distanceMinField.Root).Down(elevationMinField);
            elevationMinField.Root.Navigation(navigationToSet).Up(elevationSlider).Right(elevationMaxField).Down(gradeSectionHeader);
            elevationMaxField.Root.Navigation(navigationToSet).Up(elevationSlider).Left(elevationMinField).Down(gradeSectionHeader);

            // Grade Section
            gradeSectionHeader.Navigation(navigationToSet).Up(elevationMinField.Root).Down(avgGradeSubSection, categories);
            avgGradeSlider.Navigation(navigationToSet).Up(gradeSectionHeader).Down(avgGradeMinField);
            avgGradeMinField.Root.Navigation(navigationToSet).Up(avgGradeSlider).Right(avgGradeMaxField).Down(maxGradeSubSection);
            avgGradeMaxField.Root.Navigation(navigationToSet).Up(avgGradeSlider).Left(avgGradeMinField).Down(maxGradeSubSection);
            maxGradeSlider.Navigation(navigationToSet).Up(avgGradeSubSection).Down(maxGradeMinField);
            maxGradeMinField.Root.Navigation(navigationToSet).Up(maxGradeSlider).Right(maxGradeMaxField).Down(categories);
            maxGradeMaxField.Root.Navigation(navigationToSet).Up(maxGradeSlider).Left(maxGradeMinField).Down(categories);

            // Category Section
            categories.Query<Button>().ToList().ForEach(x => x.Navigation(navigationToSet).Up(categories, maxGradeSubSection, gradeSectionHeader).Down(categories, includeCommunityToggle).Left(categories).Right(categories));
            includeCommunityToggle.Navigation(navigationToSet).Up(categories).Down(includeNonArToggle);
            includeNonArToggle.Navigation(navigationToSet).Up(includeCommunityToggle).Down(countryField.Root);

            // Country Section
            countryField.Root.Navigation(navigationToSet).Up(includeNonArToggle).Down(countrySelected, countryResults, authorFriends.ButtonElement).Right(countryClearButton);
            countryClearButton.Navigation(navigationToSet).Up(includeNonArToggle).Down(countrySelected, countryResults, authorFriends.ButtonElement).Left(countryField.Root);
            countrySelected.Query<Button>().ToList().ForEach(x => x.Navigation(navigationToSet).Up(countrySelected, countryField.Root).Down(countrySelected, countryResults, authorFriends.ButtonElement).Left(countrySelected).Right(countrySelected));
            countryResults.Query<Button>().ToList().ForEach(x => x.Navigation(navigationToSet).Up(countryResults, countrySelected, countryField.Root).Down(countryResults, authorFriends.ButtonElement).Left(countryResults).Right(countryResults));

            // Author Section
            authorFriends.ButtonElement.Navigation(navigationToSet).Up(countryResults, countrySelected, countryField.Root).Down(authorField.Root).Right(authorMe.ButtonElement);
            authorMe.ButtonElement.Navigation(navigationToSet).Up(countryResults, countrySelected, countryField.Root).Down(authorField.Root).Left(authorFriends.ButtonElement);
            authorField.Root.Navigation(navigationToSet).Up(authorFriends.ButtonElement).Down(authorSelected, authorResults, applyButton).Right(authorClearButton);
            authorClearButton.Navigation(navigationToSet).Up(authorFriends.ButtonElement).Down(authorSelected, authorResults, applyButton).Left(authorField.Root);
            authorSelected.Query<Button>().ToList().ForEach(x => x.Navigation(navigationToSet).Up(authorSelected, authorField.Root).Down(authorSelected, authorResults, applyButton).Left(authorSelected).Right(authorSelected));
            authorResults.Query<Button>().ToList().ForEach(x => x.Navigation(navigationToSet).Up(authorResults, authorSelected, authorField.Root).Down(authorResults, applyButton).Left(authorResults).Right(authorResults));

            // Buttons
            applyButton.Navigation(navigationToSet).Up(authorResults, authorSelected, authorField.Root).Right(clearButton).Down(closeButton);
            clearButton.Navigation(navigationToSet).Up(authorResults, authorSelected, authorField.Root).Left(applyButton).Down(closeButton);
            closeButton.Navigation(navigationToSet).Up(applyButton).Down(distanceSlider);
        }

        /// <summary>
        /// A null argument toggles, based on whether the average sub-section is displayed. Both
        /// sub-sections always share one state. The icon turns 180 degrees when open, and the label
        /// switches between the show and hide strings.
        /// </summary>
        private void ExpandGradeSection(bool? setOpenState = null)
        {
            bool open = setOpenState ?? !avgGradeSubSection.GetDisplay();
            avgGradeSubSection.SetDisplay(open);
            maxGradeSubSection.SetDisplay(open);
            gradeSectionExpandIcon.style.rotate = open ? new Rotate(Angle.Degrees(180)) : new Rotate(Angle.Degrees(0));
            gradeSectionExpandLabel.text = I18n.Get(open ? "SearchFilterHideGradeSection" : "SearchFilterShowGradeSection");
        }

        /// <summary>
        /// Turns tag groups into one tuple each: slug, display name, one button per tag with its
        /// icon, and an expand button that starts hidden with a "+1" label. UpdateTags relabels
        /// that button when it collapses the group. Tuples keep the input order, which PopulateTags
        /// uses for layout.
        /// </summary>
        private class TagCategories
        {
            public List<SearchFilterButton> AllButtons { get; } = new List<SearchFilterButton>();

            public List<(string slug, string translation, List<SearchFilterButton>, SearchFilterButton toggleButton)> Categories { get; } = new List<(string slug, string translation, List<SearchFilterButton>, SearchFilterButton toggleButton)>();

            public TagCategories(IReadOnlyList<RouteTagGroupData> tags)
            {
                foreach (RouteTagGroupData tag in tags)
                {
                    (string, string, List<SearchFilterButton>, SearchFilterButton toggleButton) tagSet = (tag.Slug, tag.Name, new List<SearchFilterButton>(), null);
                    // AllButtons gathers every tag button across all groups, in the same order as
                    // the per-group lists.
                    foreach (RouteTagData tagData in tag.Tags)
                    {
                        // The tag slug is passed twice to the button and also picks the icon
                        // through TryGetAutoIcon.
                        SearchFilterButton searchFilterButton = new SearchFilterButton(tagData.Slug, tagData.Name, tagData.Slug, TryGetAutoIcon(tagData.Slug));
                        AllButtons.Add(searchFilterButton);
                        tagSet.Item3.Add(searchFilterButton);
                    }

                    tagSet.Item4 = new SearchFilterButton("expand", "+1");
                    tagSet.Item4.SetDisplay(false);
                    Categories.Add(tagSet);
                }
            }
        }
    }
}
