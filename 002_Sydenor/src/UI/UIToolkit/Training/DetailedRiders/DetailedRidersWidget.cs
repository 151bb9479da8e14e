/*
 * Builds and refreshes a scrollable, filterable rider ranking on the ride screen, showing at most
 * eleven rows at a time. Every 250 ms after Init, SparseUpdate merges live riders from the update
 * resolver with finish results pushed by the multiplayer data manager. It then filters them by
 * friends and gender, ranks them and assigns positions, and syncs the reused row elements to that
 * order. Network callbacks only record finish crossings and final-split results; the next periodic
 * update consumes them. The filter, scroll offset and followed rider are shared state, changed by
 * button clicks and read on each refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Career;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Dropdown;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.NearbyRiders;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.DetailedRiders
{
    public class DetailedRidersWidget : UitkTemplateScript, ITrainingScreenWidget,
        Caliburn.Micro.IHandle<UserSettingsRemoteChangedMessage>
    {
        /// <summary>
        /// Maximum number of rows shown at once; scrolling moves a window of this size over the
        /// full ranking.
        /// </summary>
        private const int ListItemsLimit = 11;
        private const int ListScrollStep = 5;
        /// <summary>
        /// Sentinel leader id used when no leader is given, so leader comparisons match no real
        /// rider.
        /// </summary>
        private const string LeaderNotSetFirebaseUid = "leader-not-set";

        private readonly VisualElement root;
        private readonly VisualTreeAsset riderTemplate;
        private readonly Label ridersCountLabel;
        private readonly Button friendsButton;
        private readonly Label friendsButtonLabel;
        private readonly Label categoryButtonLabel;
        private readonly Button categoryButton;
        private readonly Button scrollUpButton;
        private readonly Button scrollDownButton;
        private readonly VisualElement list;
        private readonly List<DetailedRidersItem> riderItems = new List<DetailedRidersItem>();

        /// <summary>
        /// Maps each FirebaseUid in the current filtered ranking to its zero-based rank; its Count
        /// drives the rider count, scrolling and the friends count.
        /// </summary>
        private Dictionary<string, int> allRidersSorted = new Dictionary<string, int>();
        private List<DetailedRiderItemViewModel> ridersToDisplay = new List<DetailedRiderItemViewModel>();
        private IReadOnlyList<FriendData> currentUserFriends = null;
        private bool eventMode;
        /// <summary>
        /// Index of the first ranked rider shown; kept between 0 and Count minus ListItemsLimit.
        /// </summary>
        private int firstRiderInListIndex = 0;
        private readonly Action<int> riderClicked;
        private IRideScreenCustomizationManager customizationManager;
        private RideScreenVariant rideScreenVariant;
        private RidersUpdateResolver updateResolver;
        private DetailedRidersWidgetFilter filter;
        /// <summary>
        /// -1 means no rider is followed, and GetVisualRiderType checks for it before matching ids.
        /// </summary>
        private int followedRiderId = -1;
        private string leaderFirebaseUid = LeaderNotSetFirebaseUid;
        private List<RouteSplitData> splits = new List<RouteSplitData>();
        private readonly HashSet<string> ridersWhoCrossedFinishLineFirebaseUIDs = new HashSet<string>();
        private OtherRidersPowerUnit otherRidersPowerUnit;
        private readonly List<UserSplitResultContractData> finishedRidersResults = new List<UserSplitResultContractData>();
        private CareerManager careerManager;

        private readonly Dictionary<DetailedRidersWidgetFilter, string> categoryDropdownOptions =
            new Dictionary<DetailedRidersWidgetFilter, string>()
            {
                { DetailedRidersWidgetFilter.All, I18n.Get("RideScreenDetailedRidersFilterAll") },
                { DetailedRidersWidgetFilter.Men, I18n.Get("RideScreenDetailedRidersFilterMen") },
                { DetailedRidersWidgetFilter.Women, I18n.Get("RideScreenDetailedRidersFilterWomen") }
            };

        public DetailedRidersWidget(VisualElement root, Action<int> onRiderClick = null) : base(root)
        {
            this.root = root;
            var buttonsLine = root.AssertQ("CommonLine");

            ridersCountLabel = buttonsLine.AssertQ<Label>("RidersCount");
            friendsButton = buttonsLine.AssertQ<Button>("FriendsButton");
            friendsButtonLabel = friendsButton.AssertQ<Label>();
            categoryButton = buttonsLine.AssertQ<Button>("CategoryButton");
            categoryButtonLabel = categoryButton.AssertQ<Label>();
            scrollUpButton = root.AssertQ<Button>("ScrollUp");
            scrollDownButton = root.AssertQ<Button>("ScrollDown");
            list = root.AssertQ("List");
            // The list's first child only supplies the row template; Init clears it from the list
            // later.
            riderTemplate = list.Children().First().GetTemplate();
            riderClicked = onRiderClick;

            friendsButton.Clicked(() =>
            {
                // XOR toggles only the Friends bit and keeps the Men or Women choice.
                filter ^= DetailedRidersWidgetFilter.Friends;
                SparseUpdate();
            });

            categoryButton.Clicked(() =>
            {
                OpenCategoryDropdown(categoryButton);
            });
            
            scrollUpButton.Clicked(() =>
            {
                HandleScroll(true);
            });
            
            scrollDownButton.Clicked(() =>
            {
                HandleScroll(false);
            });
        }

        public void Init(IRideScreenCustomizationManager newCustomizationManager,
            RideScreenVariant variant,
            RidersUpdateResolver resolver,
            NetworkControllerWatch networkController,
            CareerManager careerManagerToSet,
            List<RouteSplitData> splitsToSet, IReadOnlyList<FriendData> friends,
            bool isEventMode,
            string leaderFirebaseUidToSet = LeaderNotSetFirebaseUid)
        {
            customizationManager = newCustomizationManager;
            updateResolver = resolver;
            careerManager = careerManagerToSet;
            eventMode = isEventMode;
            rideScreenVariant = variant;
            splits = splitsToSet;
            currentUserFriends = friends;
            leaderFirebaseUid = leaderFirebaseUidToSet ?? LeaderNotSetFirebaseUid;
            // The power unit comes from the nearby riders widget for this variant, so both widgets
            // show power the same way.
            otherRidersPowerUnit = customizationManager.GetNearbyRidersWidget(rideScreenVariant).IndicatorUnit;
            if (networkController != null)
            {
                networkController.MultiplayerClientDataManager.SplitDataChanged += SplitDataChanged;
                // Each handler is removed when the root leaves the panel, so the manager stops
                // calling into a widget that is no longer shown.
                root.RegisterCallback<DetachFromPanelEvent>(_ => networkController.MultiplayerClientDataManager.SplitDataChanged -= SplitDataChanged);

                networkController.MultiplayerClientDataManager.RiderConnected += RiderConnected;
                root.RegisterCallback<DetachFromPanelEvent>(_ => networkController.MultiplayerClientDataManager.RiderConnected -= RiderConnected);

                networkController.MultiplayerClientDataManager.RiderRemoved += RiderRemoved;
                root.RegisterCallback<DetachFromPanelEvent>(_ => networkController.MultiplayerClientDataManager.RiderRemoved -= RiderRemoved);
            }

            list.Clear();
            friendsButton.SetDisplay(false);
            // Refreshes the list every 250 ms, in addition to the direct calls made on clicks and
            // rider changes.
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(250));
        }

        public void SetRider(SydenorRider rider)
        {
            // A null rider is ignored, and the previously followed rider stays selected.
            if (rider == null) return;
            followedRiderId = ((IRider)rider).Id;
            SparseUpdate();
        }
        
        private void SparseUpdate()
        {
            // Does nothing before Init supplies a resolver, or while the widget is hidden. The
            // steps below must run in this order, because each one reads the ranking built by
            // UpdateRidersToDisplay.
            if (updateResolver == null) return;
            if (!GetDisplay()) return;
            UpdateRidersToDisplay();
            UpdateFriendsButtons();
            UpdateRiderItems();
            UpdateScrollButtons();
        }

        private void UpdateRidersToDisplay()
        {
            int positionsOffset = 0;
            List<DetailedRiderItemViewModel> finishedRidersFromMpServerToConsider = new List<DetailedRiderItemViewModel>();
            if (eventMode)
            {
                // In event mode, finished riders come from server split results, and the last
                // split's distance serves as the route length (NaN when there are no splits).
                var routeLength = splits.LastOrDefault()?.DistanceMeters ?? double.NaN;
                finishedRidersFromMpServerToConsider = finishedRidersResults
                    .Select(r => new DetailedRiderItemViewModel(r, GetVisualRiderType(r.FirebaseUid), routeLength))
                    .ToList();

                // Counts riders recorded crossing the finish line whose server result has not
                // arrived yet. Each one shifts every position down. For example, 3 crossings with
                // 2 results give an offset of 1, so the first listed rider becomes position 2.
                var totalFinishedRiders = ridersWhoCrossedFinishLineFirebaseUIDs
                    .Count(id => finishedRidersFromMpServerToConsider.All(r => r.FirebaseUid != id));
                positionsOffset = totalFinishedRiders;
            }

            var data = updateResolver.SortedRiders.ToList();
            var followedRider = data.FirstOrDefault(x => x.Id == followedRiderId);
            var grLeader = data.FirstOrDefault(x => x.FirebaseUid == leaderFirebaseUid);

            // With no followed rider, the group leader takes that role, so filters never hide it.
            if (followedRider == null) followedRider = grLeader;
            // Hidden riders stay only if they are the followed rider or the leader. Riders already
            // at the finish are dropped from the live set, because finished entries come from the
            // server results.
            data = data
                .Where(x => (!x.HiddenInRiderListViews || x == followedRider || x == grLeader) && !x.IsAtFinish)
                .ToList();
            var viewModelData = data
                .Select(r => new DetailedRiderItemViewModel(r, otherRidersPowerUnit, GetVisualRiderType(r.FirebaseUid, r.Id)))
                .ToList();
            
            viewModelData.AddRange(finishedRidersFromMpServerToConsider);
            // A rider in both the live and the finished sets appears once, and the finished entry
            // wins because true sorts first. This also keeps FirebaseUid unique for the
            // ToDictionary below.
            viewModelData = viewModelData
                .GroupBy(x => x.FirebaseUid)
                .Select(g => g.OrderByDescending(x => x.IsFinished).First())
                .ToList();
            // The followed rider and the leader pass every filter.
            if ((filter & DetailedRidersWidgetFilter.Friends) != 0)
            {
                viewModelData = viewModelData.Where(x => IsFriend(x.FirebaseUid) ||
                                                         x.IsOneOf(followedRider, grLeader)).ToList();
            }

            // Women is checked first, so it wins if both gender bits are ever set.
            if ((filter & DetailedRidersWidgetFilter.Women) != 0)
            {
                viewModelData = viewModelData
                                .Where(x => x.Gender == UserGender.Female || x.IsOneOf(followedRider, grLeader))
                                .ToList();
            }
            else if ((filter & DetailedRidersWidgetFilter.Men) != 0)
            {
                viewModelData = viewModelData.Where(x => x.Gender == UserGender.Male ||
                                                         x.IsOneOf(followedRider, grLeader)).ToList();
            }

            // Finished riders come first, ordered by earlier finish time, then everyone else by
            // distance covered. Positions are one-based plus the offset in event mode, otherwise
            // -1; index 0 with an offset of 1 gives position 2.
            viewModelData = viewModelData
                .OrderByDescending(r => r.IsFinished)
                .ThenBy(r => r.FinishTime)
                .ThenByDescending(r => r.RouteDistance)
                .Select((r, index) =>
                {
                    r.SetPosition(eventMode ? index + 1 + positionsOffset : -1);
                    return r;
                }).ToList();
            allRidersSorted = viewModelData.Select((data, index) => new { data.FirebaseUid, index })
                .ToDictionary(x => x.FirebaseUid, x => x.index);
            // Only the current scroll window becomes rows.
            ridersToDisplay = viewModelData.Skip(firstRiderInListIndex).Take(ListItemsLimit).ToList();
            
            // The gap reference is the top of the filtered ranking, not the group leader. A row at
            // 11500 m behind a top rider at 12000 m gets 500. Finished rows and the top row get no
            // gap.
            var leader = viewModelData.FirstOrDefault();
            foreach (var row in ridersToDisplay)
            {
                if (leader == null) break;
                if (row != leader && !row.IsFinished)
                {
                    row.SetDistanceDifference(leader.RouteDistance - row.RouteDistance);
                }
            }
            
            ridersCountLabel.text = I18n.Get("RideScreenNumberOfRiders", allRidersSorted.Count).ToUpper();
        }

        private void UpdateFriendsButtons()
        {
            var toggled = (filter & DetailedRidersWidgetFilter.Friends) != 0;
            // The count runs over the ranking, which is already friend-filtered when the toggle is
            // on.
            var friendsCount = allRidersSorted.Count(r => IsFriend(r.Key));
            if (friendsCount <= 0)
            {
                // When the toggle is on but no friends remain, clearing the bit and rerunning the
                // update rebuilds the unfiltered list. That nested call then hides the button, and
                // the recursion ends because the bit is now clear.
                if (toggled)
                {
                    filter &= ~DetailedRidersWidgetFilter.Friends;
                    SparseUpdate();
                    return;
                }

                friendsButton.SetDisplay(false);
                return;
            }

            friendsButton.SetDisplay(true);
            friendsButtonLabel.text = I18n.Get("RideScreenNumberOfFriends", friendsCount).ToUpper();
            friendsButton.EnableInClassList("toggled", toggled);
        }

        private void SplitDataChanged(int splitIndex, List<UserSplitResultContractData> splitResults)
        {
            // Only results for the last split count as finishes. A rider's first result is kept,
            // and later duplicates are ignored.
            if (splitIndex == splits.Count - 1)
            {
                foreach (var res in splitResults)
                {
                    if (!finishedRidersResults.Exists(result => result.FirebaseUid == res.FirebaseUid))
                    {
                        finishedRidersResults.Add(res);
                    }
                }
            }
        }

        private void UpdateRiderItems()
        {
            // Clearing the flag first lets SortActiveRiderItems drop every row whose flag is still
            // false after this pass.
            foreach (var riderItem in riderItems)
            {
                riderItem.CurrentlyInList = false;
            }

            foreach (var rider in ridersToDisplay)
            {
                // Rows are matched by FirebaseUid and updated in place, so each refresh does not
                // rebuild the visual elements.
                var existingRiderItem = riderItems.FirstOrDefault(r => r.RiderFirebaseUid == rider.FirebaseUid);
                if (existingRiderItem != null)
                {
                    existingRiderItem.UpdateRider(rider);
                    continue;
                }

                var templateContainer = riderTemplate.CloneTree();
                // flexShrink 0 stops rows from being compressed when the list container is short.
                templateContainer.style.flexShrink = 0;
                riderItems.Add(new DetailedRidersItem(templateContainer, rider, careerManager, riderClicked));
                list.Add(templateContainer);
            }

            SortActiveRiderItems();
        }

        private void RemoveRiderItem(DetailedRidersItem item)
        {
            if (item == null)
            {
                return;
            }

            item.Root.RemoveFromHierarchy();
            riderItems.Remove(item);
        }

        private void SortActiveRiderItems()
        {
            //Removing unactive items
            riderItems.Where(x => !x.CurrentlyInList).ToList().ForEach(RemoveRiderItem);

            //Sorting
            riderItems.Sort((a, b) =>
                allRidersSorted.GetValueOrDefault(b.RiderFirebaseUid, Int32.MaxValue).CompareTo(
                        allRidersSorted.GetValueOrDefault(a.RiderFirebaseUid, Int32.MaxValue)));

            // The first row is brought to the front, and each later row is placed behind the
            // previous one. Ranks 5, 3, 1 end up in the hierarchy as 1, 3, 5, with the best rank
            // at the top.
            for (var i = 0; i < riderItems.Count; i++)
            {
                if (i == 0)
                {
                    riderItems[i].Root.BringToFront();
                    continue;
                }

                riderItems[i].Root.PlaceBehind(riderItems[i - 1].Root);
            }
        }

        private bool IsFriend(string firebaseUid)
        {
            // With no friends list, nobody counts as a friend.
            return currentUserFriends != null && currentUserFriends.Any(f => f.FirebaseUid == firebaseUid);
        }

        /// <summary>
        /// Flags add up, so one rider can be Followed, Leader and Friend together. Server results
        /// pass no local id, so they never get Followed.
        /// </summary>
        private VisualRiderType GetVisualRiderType(string firebaseUid, int localId = -1)
        {
            VisualRiderType type = VisualRiderType.None;
            if (followedRiderId != -1 && localId == followedRiderId)
            {
                type |= VisualRiderType.Followed;
            }

            if (firebaseUid == leaderFirebaseUid)
            {
                type |= VisualRiderType.Leader;
            }

            if (IsFriend(firebaseUid))
            {
                type |= VisualRiderType.Friend;
            }

            return type;
        }

        private void HandleScroll(bool up)
        {
            // Moves the window by five rows, clamped at both ends; the new offset is applied on
            // the next refresh. With 20 ranked riders, scrolling down from 5 gives min(10, 9) = 9.
            firstRiderInListIndex = up
                ? Math.Max(firstRiderInListIndex - ListScrollStep, 0)
                : Math.Min(firstRiderInListIndex + ListScrollStep, allRidersSorted.Count - ListItemsLimit);
        }

        private void UpdateScrollButtons()
        {
            // When every rider fits, both buttons are hidden and the offset returns to 0. This
            // also repairs a negative value from HandleScroll.
            if (allRidersSorted.Count <= ListItemsLimit)
            {
                scrollUpButton.SetDisplay(false);
                scrollDownButton.SetDisplay(false);
                firstRiderInListIndex = 0;
                return;
            }
            
            scrollUpButton.SetDisplay(firstRiderInListIndex != 0);
            // The down button disappears once the window reaches the last full page.
            scrollDownButton.SetDisplay(firstRiderInListIndex != allRidersSorted.Count - ListItemsLimit);
        }

        private void OpenCategoryDropdown(Button button)
        {
            // Option indices follow the dictionary's All, Men, Women entries. Keys and Values
            // enumerate in matching order, so ElementAt(i) maps the selection back to its filter.
            var toggledOption = 0;
            if (filter.HasFlag(DetailedRidersWidgetFilter.Men)) toggledOption = 1;
            else if (filter.HasFlag(DetailedRidersWidgetFilter.Women)) toggledOption = 2;
            var dropdownList = new DropdownList(button, categoryDropdownOptions.Values, toggledOption);
            dropdownList.OnSelect += i =>
            {
                var selectedFilter = categoryDropdownOptions.Keys.ElementAt(i);
                var prevFriendsState = filter.HasFlag(DetailedRidersWidgetFilter.Friends);
                // Clears any previous gender bit but keeps Friends, then adds the chosen category.
                // The list changes on the next periodic refresh.
                filter = prevFriendsState ? DetailedRidersWidgetFilter.Friends : DetailedRidersWidgetFilter.All;
                switch (selectedFilter)
                {
                    case DetailedRidersWidgetFilter.All:
                    case DetailedRidersWidgetFilter.Men:
                    case DetailedRidersWidgetFilter.Women:
                        filter |= selectedFilter;
                        break;
                }

                categoryButtonLabel.text = categoryDropdownOptions[selectedFilter];
            };
            
            // The close callback removes the toggled style that the next line adds while the
            // dropdown is open.
            ParentScreen.ShowDropdown(dropdownList, () => { button.EnableInClassList("toggled", false); });
            button.EnableInClassList("toggled", true);
        }

        private void RiderCrossedFinishLine(IRouteRider rider)
        {
            // The set ignores repeat crossings by the same rider; entries are never removed here.
            ridersWhoCrossedFinishLineFirebaseUIDs.Add(rider.FirebaseUid);
        }

        private void RiderRemoved(NetRider netRider)
        {
            // Detaches from a departing rider so its finish events stop reaching this widget.
            netRider.FinishLineCrossed -= RiderCrossedFinishLine;
        }

        private void RiderConnected(NetRider netRider)
        {
            // Each connected rider reports its own finish crossing, which feeds the position
            // offset in event mode.
            netRider.FinishLineCrossed += RiderCrossedFinishLine;
        }

        void Caliburn.Micro.IHandle<UserSettingsRemoteChangedMessage>.Handle(UserSettingsRemoteChangedMessage message)
        {
            // Rereads the power unit when settings change remotely; rows pick it up at the next
            // refresh.
            otherRidersPowerUnit = customizationManager.GetNearbyRidersWidget(rideScreenVariant).IndicatorUnit;
        }
    }
}
