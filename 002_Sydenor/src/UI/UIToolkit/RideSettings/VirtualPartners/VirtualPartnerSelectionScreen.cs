/*
 * Builds and drives an overlay for picking virtual partners on a route from three sources: the
 * rider's personal record, a list of friends, and a search list that shows either recommended
 * passes or search results. Init hands the route and the starting data to the controller created
 * in CreateController, and the public Set and Show methods fill the view. Every rider row is
 * cloned from the personal record item's template and tagged with its FirebaseUid in userData.
 * Each row's add button toggles the partner through the controller and mirrors the result in the
 * checked class. Search input is read as a name or as a weighted power value, depending on the
 * toggle group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Sydenor;
using Sydenor.Backend;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;

using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;

using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.RideSettings.VirtualPartners
{
    public class VirtualPartnerSelectionScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// USS class marking a row whose rider is currently chosen as a partner; it is set from the
        /// selected lists when rows are built and toggled by each row's add button.
        /// </summary>
        private const string RiderSelectedClass = "checked";
        private const string RiderItemClass = "rider-item";
        /// <summary>
        /// Index of the name option in the two-button search type toggle; index 1 is weighted
        /// power, so state[SearchModeName] being false means power search.
        /// </summary>
        private const int SearchModeName = 0;

        private Button backButton;
        private VisualElement backdrop;
        private Button clearButton;
        private VisualElement content;
        private VirtualPartnerSelectionScreenController controller;
        private VisualElement friendsList;
        private VisualElement loading;
        private Label noResultsLabel;
        private Label recommendedPassesLabel;

        /// <summary>
        /// Fixed row for the personal record, reused on every SetPersonalRecord call; its template
        /// is also the source for every friend and pass row, so LoadViews must run before any Show
        /// or Set method.
        /// </summary>
        private VisualElement prItem;
        private VisualElement prSection;
        private TextFieldContainer searchField;
        private ToggleButtonGroup searchTypeSwitch;
        private VisualElement shownPassesList;

        private Label searchMoreCharsLabel;

        // Passes
        private VisualTreeAsset virtualPartnerAsset;

        public override string AnalyticName => "virtual-partners-selection";



        protected override bool ApplySafeRightOffset => true;

        protected override void Awake()
        {
            base.Awake();
            // Set after base.Awake so the base setup runs before the screen is flagged as an
            // overlay.
            IsOverlayScreen = true;
        }

        protected override UitkScreenController CreateController()
        {
            // Keeps the added controller in a field as well as returning it, since Init and the
            // search and add handlers call it directly.
            return controller = gameObject.AddComponent<VirtualPartnerSelectionScreenController>();
        }

        public void Init(int routeId, VirtualPartnerData personalRecord, List<VirtualPartnerData> friendVirtualPartners)
        {
            // Passes the route and starting data through unchanged; the screen itself keeps none
            // of it.
            controller.Init(routeId, personalRecord, friendVirtualPartners);
        }

        public override void OnEscape()
        {
            // Escape is ignored while another screen sits above this one, so only the topmost
            // screen closes.
            if (!IsOnTop)
                return;

            Close();
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            backdrop = root.AssertQ("Backdrop");
            backButton = root.AssertQ<Button>("BackButton");
            loading = root.AssertQ("Loading");
            content = root.AssertQ("ContentScrollView");

            // Personal record
            prSection = root.AssertQ("PRSection");
            prItem = prSection.AssertQ("PersonalRecordItem");
            virtualPartnerAsset = prItem.GetTemplate();

            // Friends
            var friendsSection = root.AssertQ("FriendsSection");
            friendsList = friendsSection.AssertQ("List");
            // Removes children from the layout so the list holds only rows built by
            // SetFriendsSection.
            friendsList.Clear();

            // Search
            var searchSection = root.AssertQ("SearchSection");
            shownPassesList = searchSection.AssertQ("List");
            // Removes children from the layout so the list holds only rows built by
            // ShowVirtualPartners.
            shownPassesList.Clear();
            searchField = new TextFieldContainer(searchSection.AssertQ("SearchContainer"));
            searchField.RegisterValueChangedCallback(OnSearchFieldChanged);
            searchField.PlaceholderText = I18n.Get("EnterNameSearchFieldPlaceholder");

            searchTypeSwitch = searchSection.AssertQ<ToggleButtonGroup>("SearchTypeSwitch");
            searchTypeSwitch.RegisterValueChangedCallback(evt => OnSearchSwitchChanged(evt.newValue));
            // Starts in name mode: bit mask 1 selects button 0 of the 2 buttons.
            searchTypeSwitch.value = new ToggleButtonGroupState(1ul, 2);
            searchTypeSwitch.delegatesFocus = false;
            searchTypeSwitch.RegisterCallback<NavigationSubmitEvent>(evt =>
            {
                // A submit from navigation flips the mode: mask 2 selects power when name was
                // active, otherwise mask 1 selects name. Propagation is stopped so the submit is
                // handled only here.
                searchTypeSwitch.value = new ToggleButtonGroupState(searchTypeSwitch.value[SearchModeName] ? 2u : 1u, 2);
                evt.StopPropagation();
            });
            noResultsLabel = root.AssertQ<Label>("NoResultsLabel");
            recommendedPassesLabel = root.AssertQ<Label>("RecommendedPassesLabel");

            searchMoreCharsLabel = searchSection.AssertQ<Label>("MoreChars");
            clearButton = searchSection.AssertQ<Button>("ClearButton");
            clearButton.Clicked(() =>
            {
                searchField.Text = string.Empty;
                Focus(searchField.Root);
            });

            searchMoreCharsLabel.SetDisplay(false);
            clearButton.SetDisplay(false);

            backdrop.Clicked(Close);
            backButton.Clicked(Close);
            noResultsLabel.SetDisplay(false);

            // Content stays hidden behind the loading view until SetLoading(false) is called.
            SetLoading(true);
        }

        public void SetLoading(bool isLoading)
        {
            content.SetDisplay(!isLoading);
            loading.SetDisplay(isLoading);
            ReScan();
        }

        public void ShowSearchResults(List<VirtualPartnerData> results,
            List<VirtualPartnerData> alreadySelected = null)
        {
            recommendedPassesLabel.SetDisplay(false);
            ShowVirtualPartners(results, alreadySelected);
        }

        public void ShowRecommendedPasses(List<VirtualPartnerData> results)
        {
            recommendedPassesLabel.SetDisplay(true);
            ShowVirtualPartners(results);
        }

        private void ShowVirtualPartners(List<VirtualPartnerData> results,
            List<VirtualPartnerData> alreadySelected = null)
        {
            shownPassesList.Clear();
            if (results.IsNullOrEmpty())
            {
                // The no-results label shows only for a query long enough to have been searched: 3
                // trimmed characters in name mode, 1 in power mode. For example, "ab" in name mode
                // leaves it hidden. A null Text makes the comparison false.
                noResultsLabel.SetDisplay(searchField.Text?.Trim()?.Length >= (searchTypeSwitch.value[SearchModeName]
                    ? 3
                    : 1));
                recommendedPassesLabel.SetDisplay(false);
                return;
            }

            noResultsLabel.SetDisplay(false);

            foreach (var passData in results)
            {
                var virtualPartner = virtualPartnerAsset.CloneTree();
                // A row starts checked only when alreadySelected is given and contains this entry,
                // so recommended passes never start checked.
                virtualPartner.EnableInClassList(RiderSelectedClass, alreadySelected?.Contains(passData) == true);
                SetItem(virtualPartner, passData);
                shownPassesList.Add(virtualPartner);
            }

            ReScan();
        }

        private void OnSearchSwitchChanged(ToggleButtonGroupState state)
        {
            // Clears the query so text typed in one mode is not kept under the other mode's rules;
            // the placeholder and the on-screen keyboard then switch to match the new mode.
            searchField.Text = string.Empty;

            searchField.PlaceholderText = state[SearchModeName]
                ? I18n.Get("EnterNameSearchFieldPlaceholder")
                : I18n.Get("EnterWeightedPowerSearchFieldPlaceholder");

            searchField.Root.AssertQ<TextField>().keyboardType = state[SearchModeName]
                ? TouchScreenKeyboardType.Default
                : TouchScreenKeyboardType.NumbersAndPunctuation;
        }

        private void OnSearchFieldChanged(ChangeEvent<string> evt)
        {
            var searchText = evt.newValue.Trim();
            var nameSearch = searchTypeSwitch.value[SearchModeName];
            // The hint shows only for a name query of 1 or 2 trimmed characters, just below the
            // 3-character minimum the no-results label uses.
            searchMoreCharsLabel.SetDisplay(nameSearch && searchText.Length > 0 &&
                                            searchText.Length < 3);
            // Uses the untrimmed value, so a field holding only spaces still shows the clear
            // button.
            clearButton.SetDisplay(evt.newValue.Length > 0);
            // Empty text goes to the string overload even in power mode.
            if (nameSearch || searchText.Length == 0)
            {
                controller.SearchUsers(searchText);
            }
            else
            {
                // A decimal comma is turned into a dot before parsing with the invariant culture,
                // so "3,5" gives 3.5. Text that does not parse is sent as -1.
                if (float.TryParse(searchText.Replace(',', '.'), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out var value))
                    controller.SearchUsers(value);
                else
                    controller.SearchUsers(-1f);
            }
        }

        public void SetPersonalRecord(VirtualPartnerData pr, bool selected)
        {
            if (pr == null)
            {
                // A null record hides the whole section instead of showing an empty row.
                prSection.SetDisplay(false);
                return;
            }

            prSection.SetDisplay(true);
            prItem.EnableInClassList(RiderSelectedClass, selected);
            SetItem(prItem, pr);
        }

        public void SetFriendsSection(List<VirtualPartnerData> friends,
            List<VirtualPartnerData> selectedVirtualPartners)
        {
            // The rebuild is skipped when the list already holds the same riders in the same
            // order, compared by the FirebaseUid that SetItem stores in userData. For example,
            // rows "a","b" and friends "a","b" only get their checked state refreshed.
            if (friends?.Count > 0 && friendsList.childCount == friends.Count &&
                friendsList.ChildrenList().Select(x => x.userData as string)
                    .SequenceEqual(friends.Select(x => x.FirebaseUid)))
            {
                for (var i = 0; i < friendsList.childCount; i++)
                {
                    friendsList[i].EnableInClassList(RiderSelectedClass, selectedVirtualPartners.Contains(friends[i]));
                }

                return;
            }

            friendsList.Clear();

            // A null friends list is treated as a failed load and an empty one as having no
            // friends; each case gets its own message.
            var state = FriendsSectionState.FriendsAvailable;
            if (friends == null)
                state = FriendsSectionState.Error;
            else if (friends.Count == 0)
                state = FriendsSectionState.NoFriends;

            var noFriendsLabel = root.AssertQ<Label>("NoFriendsLabel");
            if (state != FriendsSectionState.FriendsAvailable)
            {
                noFriendsLabel.SetDisplay(true);
                noFriendsLabel.text = I18n.Get(state == FriendsSectionState.NoFriends
                    ? "VirtualPartnersNoFriendsAvailable"
                    : "OopsGeneralErrorMessage");
                return;
            }

            noFriendsLabel.SetDisplay(false);

            foreach (var friend in friends)
            {
                var friendElement = virtualPartnerAsset.CloneTree();
                friendElement.EnableInClassList(RiderSelectedClass, selectedVirtualPartners.Contains(friend));
                SetItem(friendElement, friend);
                // Forces the friend icon on for every row in this section, overriding SetItem,
                // which shows it only when IsFriend is true.
                friendElement.AssertQ("FriendsIcon").SetDisplay(true);
                friendsList.Add(friendElement);
            }

            ReScan();
        }

        private void SetItem(VisualElement item, VirtualPartnerData data)
        {
            item.AddToClassList(RiderItemClass);
            // The uid stored here is what SetFriendsSection compares when deciding whether to
            // rebuild.
            item.userData = data.FirebaseUid;

            var avatarImage = item.AssertQ<RemoteImage>("AvatarImage");
            avatarImage.Url = data.UserAvatarUrl;

            item.AssertQ<Label>("NameLabel").text = data.UserName;

            item.AssertQ("Time").AssertQ<Label>("Value").text = TimeFormatter.Format(data.Duration.TotalSeconds,
                TimeFormat.Style2);
            item.AssertQ("Power").AssertQ<Label>("Value").text = Units.FormatWkg(data.AveragePowerPerKg);
            // An unknown IsFriend counts as false and hides the icon.
            item.AssertQ("FriendsIcon").SetDisplay(data.IsFriend.GetValueOrDefault());

            var addButton = item.AssertQ<Button>("AddButton");
            addButton.Clicked(() =>
            {
                // The controller's list decides whether a click adds or removes the partner, and
                // the checked class is then updated to match.
                if (controller.IsVirtualPartnerAdded(data))
                {
                    controller.RemoveVirtualPartner(data);
                    item.RemoveFromClassList(RiderSelectedClass);
                }
                else
                {
                    controller.AddVirtualPartner(data);
                    item.AddToClassList(RiderSelectedClass);
                }
            });
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            base.SetUpNavigation(navigationToSet);

            var back = backButton;
            // The back button is the default focus target.
            navigationToSet.Default = back;

            var prAddButton = prItem.AssertQ<Button>("AddButton");

            // Targets are listed nearest first. FirstOrDefault and ElementAtOrDefault give null
            // for an empty list or an index past either end (such as i - 1 at i = 0), leaving the
            // later arguments.
            back.Navigation(navigationToSet).Down(prItem, friendsList.Children().FirstOrDefault(), searchField.Root);
            prAddButton.Navigation(navigationToSet).Up(back).Down(friendsList.Children().FirstOrDefault(), searchField);

            var friendsActualCount = friendsList.childCount;
            var friendsElementList = friendsList.ChildrenList();

            for (var i = 0; i < friendsActualCount; i++)
                friendsElementList[i].AssertQ<Button>("AddButton").Navigation(navigationToSet).Up(
                        friendsElementList.ElementAtOrDefault(i - 1), prAddButton, back)
                    .Down(friendsElementList.ElementAtOrDefault(i + 1), searchField.Root);

            // The search field and the type toggle sit side by side and share the same up and down
            // targets.
            searchField.Root.Navigation(navigationToSet).Up(friendsElementList.LastOrDefault(), prAddButton, back)
                .Down(shownPassesList.Children().FirstOrDefault()).Right(searchTypeSwitch);
            searchTypeSwitch.Navigation(navigationToSet).Up(friendsElementList.LastOrDefault(), prAddButton, back)
                .Down(shownPassesList.Children().FirstOrDefault()).Left(searchField);

            var passesCount = shownPassesList.Children().Count();
            var passesList = shownPassesList.ChildrenList();

            // Each pass row links up and down to its neighbours; the first row leads up to the
            // search field, and the last has no down target.
            for (var i = 0; i < passesCount; i++)
                passesList[i].AssertQ<Button>("AddButton").Navigation(navigationToSet).Up(
                    passesList.ElementAtOrDefault(i - 1),
                    searchField.Root).Down(passesList.ElementAtOrDefault(i + 1));
        }

        /// <summary>
        /// Which message SetFriendsSection shows, chosen from a null, empty or non-empty friends
        /// list.
        /// </summary>
        private enum FriendsSectionState
        {
            FriendsAvailable,
            NoFriends,
            Error
        }
    }
}
