/*
 * Shows a live list of the riders near the followed rider on the ride screen, plus either a rider
 * count or the race position, and a toggle that limits the list to friends. Init stores the rider
 * resolver, friend ids and leader uid, then registers SparseUpdate to run every 250 ms; SetRider,
 * the friends toggle and customization changes also run it directly. Each pass picks a window of
 * riders around the followed rider, keeping the leader visible, and builds a set of visual flags
 * for each one. It then reuses, recycles or creates NearbyRiderListItem rows to match the window
 * and reorders the visual tree. In customization mode, MockInit stops live updates and fills the
 * list with mock riders that are reloaded on geometry changes.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.NearbyRiders.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.NearbyRiders {

    public class NearbyRidersWidget :

        UitkTemplateScript,
        ITrainingScreenWidget,
        ICustomizableVisibility,
        ICustomizableEditation,
        ICustomizableAffected,
        ICustomizableMock,
        IHandle<KudosReceivedMessage> {

        private const string LeaderNotSetFirebaseUid = "leader-not-set";
        private const float RiderItemHeight = 60f;
        /// <summary>
        /// Caps how many rows are shown however tall the list gets; RiderDisplayLimit clamps its
        /// result to between 1 and this value.
        /// </summary>
        private const int MaxDisplayLimit = 11;

        private readonly IUserSettingsManager userSettingsManager;
        private readonly IRideScreenCustomizationManager customizationManager;
        private readonly CareerManager careerManager;
        private readonly DeviceSetManager deviceSetManager;

        private readonly VisualTreeAsset riderTemplate;
        private readonly Label titleLabel;
        private readonly Button friendsButton;
        private readonly Label friendsButtonLabel;
        private readonly VisualElement raceLine;
        private readonly Label riderPositionLabel;
        private readonly Label riderCountLabel;
        private readonly VisualElement outerList;
        private readonly VisualElement list;
        private readonly VisualElement? nearbyRidersSpacer;
        /// <summary>
        /// riderItems holds the rows currently in the list, riderItemsPool holds detached rows kept
        /// for reuse, and ridersToDisplay is the working window rebuilt on each SparseUpdate.
        /// </summary>
        private readonly List<NearbyRiderListItem> riderItems = new();
        private readonly Stack<NearbyRiderListItem> riderItemsPool = new();
        private readonly List<IRouteRider> ridersToDisplay = new();

        /// <summary>
        /// Stays null until Init receives a friend list, and in that case IsFriend returns false
        /// for every rider.
        /// </summary>
        private HashSet<string>? currentUserFriendIds;
        private RidersUpdateResolver? updateResolver;
        private readonly Action<int>? riderClicked;
        private EventCallback<GeometryChangedEvent>? mockReloadCallback;

        private RideScreenVariant rideScreenVariant;
        private bool raceMode;
        private bool mockMode;
        private bool showOnlyFriends;
        /// <summary>
        /// Stays -1 until SetRider is called, so until then lookups by this id find nothing and the
        /// leader is followed instead.
        /// </summary>
        private int followedRiderId = -1;
        private string leaderFirebaseUid = LeaderNotSetFirebaseUid;

        public OtherRidersPowerUnit OtherRidersPowerUnit => customizationManager.GetNearbyRidersWidget(rideScreenVariant).IndicatorUnit;

        string ICustomizableVisibility.WidgetDisabledMessage => I18n.Get("CustomizationScreenNearbyListHidden");

        // Calculates the maximum number of rider items that can be displayed based on the height of the outer list. It also counts the height of the nearby-riders-spacer element.
        // So that it never shows partial items.
        private int RiderDisplayLimit {
            // Example: an outer list height of 400 and a spacer height of 20 give 420 / 60 = 7
            // rows, and a list that has not been laid out yet still gives at least 1.
            get {
                var height = outerList.resolvedStyle.height + (nearbyRidersSpacer?.resolvedStyle?.height ?? 0f);
                return Mathf.Clamp(Mathf.FloorToInt(height / RiderItemHeight), 1, MaxDisplayLimit);
            }
        }

        /// <summary>
        /// Every element lookup here must succeed, and the list must already hold one rider item,
        /// because its template is reused to clone every later row.
        /// </summary>
        public NearbyRidersWidget(VisualElement root, Action<int>? onRiderClick = null) : base(root) {
            riderClicked = onRiderClick;
            userSettingsManager = Caliburn.Micro.IoC.Get<IUserSettingsManager>();
            customizationManager = Caliburn.Micro.IoC.Get<IRideScreenCustomizationManager>();
            careerManager = Caliburn.Micro.IoC.Get<CareerManager>();
            deviceSetManager = Caliburn.Micro.IoC.Get<DeviceSetManager>();
            var commonLine = root.AssertQ("CommonLine");
            titleLabel = commonLine.AssertQ<Label>("Title");
            friendsButton = commonLine.AssertQ<Button>("FriendsButton");
            friendsButtonLabel = friendsButton.AssertQ<Label>();
            raceLine = root.AssertQ("RaceLine");
            riderPositionLabel = raceLine.AssertQ<Label>("RiderPosition");
            riderCountLabel = raceLine.AssertQ<Label>("TotalRiders");
            outerList = root.AssertQ("OuterList");
            list = outerList.AssertQ("List");
            nearbyRidersSpacer = root.parent?.Q(null, "nearby-riders-spacer");
            var firstRiderItemRoot = list.Children().First();
            riderTemplate = firstRiderItemRoot.GetTemplate();

            // The toggle rebuilds the list immediately instead of waiting for the next timed
            // update.
            friendsButton.Clicked(() => {
                showOnlyFriends = !showOnlyFriends;
                SparseUpdate();
            });
        }

        /// <summary>
        /// The list is cleared because its children are rebuilt from riderItems on the next update.
        /// If friends is null, the friend ids from an earlier call are kept.
        /// </summary>
        public void Init(RideScreenVariant variant, RidersUpdateResolver resolver, IReadOnlyList<FriendData>? friends, bool isRaceOrGr, string? leaderFirebaseUidToSet = null) {
            raceMode = isRaceOrGr;
            rideScreenVariant = variant;
            list.Clear();

            raceLine.SetDisplay(isRaceOrGr);
            // The friends button stays hidden until SparseUpdate counts at least one friend among
            // the riders.
            friendsButton.SetDisplay(false);

            if (friends != null) {
                currentUserFriendIds = new HashSet<string>(friends.Select(x => x.FirebaseUid));
            }
            leaderFirebaseUid = leaderFirebaseUidToSet ?? LeaderNotSetFirebaseUid;

            updateResolver = resolver;

            RegisterUpdateFunc(SparseUpdate, System.TimeSpan.FromMilliseconds(250));
        }

        public void SetRider(SydenorRider? rider) {
            if (rider == null) {
                return;
            }
            followedRiderId = ((IRider)rider).Id;
            SparseUpdate();
        }

        bool ICustomizableVisibility.GetWidgetVisibility() {
            return customizationManager.GetNearbyRidersWidget(rideScreenVariant).WidgetVisibility;
        }

        void ICustomizableVisibility.SetWidgetVisibility(bool value) {
            customizationManager.SetNearbyRidersWidget(rideScreenVariant, x => x.WidgetVisibility = value);
        }

        // Fills the ridersToDisplay list with riders that should be displayed on the screen.
        // The logic is bloated, but it prioritizes riders in a specific order for different cicrumstances.
        // Returned value represents the number of riders that can be displayed on the screen.
        private int UpdateRidersToDisplay() {
            // Priority riders are used only when the friends filter is off; with the filter on,
            // the full sorted list is used so every friend can be found.
            ridersToDisplay.Clear();
            var sortedRiders = updateResolver!.CanUsePriorityRiders && showOnlyFriends == false
                ? updateResolver.PriorityRiders.ToList()
                : updateResolver.SortedRiders.ToList();
            var riderDisplayLimit = RiderDisplayLimit;
            var followedRider = sortedRiders.FirstOrDefault(x => x.Id == followedRiderId);
            var leader = sortedRiders.FirstOrDefault(x => x.FirebaseUid == leaderFirebaseUid);

            // The followed rider is looked up before the filters below, and if it is not found the
            // leader becomes the centre of the window.
            followedRider ??= leader;
            // Riders at the finish or hidden from lists are dropped. The followed rider and the
            // leader always pass the friends filter.
            sortedRiders = sortedRiders.Where(x => !x.IsAtFinish && !x.HiddenInRiderListViews).ToList();
            if (showOnlyFriends) {
                sortedRiders = sortedRiders.Where(x => ReferenceEquals(x, followedRider) || ReferenceEquals(x, leader) || IsFriend(x)).ToList();
            }

            if (followedRider == null) {
                ridersToDisplay.AddRange(sortedRiders.Take(riderDisplayLimit));
                return riderDisplayLimit;
            }

            // Centres the window on the followed rider and pulls it back if it would run past the
            // end. Example with a limit of 5 and 20 riders: a followed rider at index 7 gives a
            // start of 5 (indices 5 to 9), and one at index 18 gives 16, which is then moved back
            // to 15 (indices 15 to 19). If the followed rider was removed by the filter, IndexOf
            // gives -1, which clamps to the start.
            var followedRidersIndex = Mathf.Clamp(sortedRiders.IndexOf(followedRider) - riderDisplayLimit / 2, 0, sortedRiders.Count - 1);
            if (followedRidersIndex + riderDisplayLimit > sortedRiders.Count) {
                followedRidersIndex = Mathf.Clamp(sortedRiders.Count - riderDisplayLimit, 0, sortedRiders.Count - 1);
            }

            ridersToDisplay.AddRange(sortedRiders.Skip(followedRidersIndex).Take(riderDisplayLimit));

            // Nothing more is needed when there is no leader, when the leader is already in the
            // window, or when the leader was filtered out.
            if (leader == null || ridersToDisplay.Contains(leader) || !sortedRiders.Contains(leader)) {
                return riderDisplayLimit;
            }

            var leadersIndex = sortedRiders.IndexOf(leader);
            // In case if followed rider is not the leader -> we manually place the leader at the end/beginning of the list.
            // Priority is of course given to the leader, and followed rider might not be visible.
            if (leadersIndex < followedRidersIndex) {
                // A leader ahead of the window replaces the first slot and one behind replaces the
                // last. SparseUpdate re-sorts the window afterwards, so the replaced slot's
                // position does not matter.
                ridersToDisplay[0] = leader;
            } else {
                ridersToDisplay[^1] = leader;
            }
            return riderDisplayLimit;
        }

        private void SparseUpdate() {
            if (mockMode) {
                return;
            }

            if (updateResolver == null) {
                return;
            }

            // A widget that is not displayed skips all work, including the rider count in the
            // title.
            if (!GetDisplay()) {
                return;
            }

            var riderDisplayLimit = UpdateRidersToDisplay();

            // Restores race order after the leader may have been swapped into the first or last
            // slot.
            RidersUpdateResolver.SortRiders(ridersToDisplay);

            var followedRider = updateResolver.SortedRiders.FirstOrDefault(x => x.Id == followedRiderId);
            // The title counts all visible riders known to the resolver, not just the rows in the
            // window.
            var numberOfRiders = updateResolver.SortedRiders.Count(x => !x.HiddenInRiderListViews);

            titleLabel.text = raceMode
                ? I18n.Get("RideScreenPositionInRaceLabel").ToUpper()
                : I18n.Get("RideScreenNumberOfRiders", numberOfRiders).ToUpper();

            var numberOfFriends = updateResolver.SortedRiders.Count(x => IsFriend(x) && !x.HiddenInRiderListViews);
            // With no friends present, an active friends filter is switched off and the update
            // reruns once without it. The rerun cannot recurse again, because the filter is then
            // already false.
            if (numberOfFriends <= 0) {
                if (showOnlyFriends) {
                    showOnlyFriends = false;
                    SparseUpdate();
                    return;
                }
                friendsButton.SetDisplay(false);
            } else {
                friendsButton.SetDisplay(true);
                friendsButtonLabel.text = I18n.Get("RideScreenNumberOfFriends", numberOfFriends).ToUpper();
                friendsButton.EnableInClassList("toggled", showOnlyFriends);
            }

            if (raceMode) {
                // NetRank is zero-based, so the label adds one. A missing followed rider or a
                // negative rank shows "-".
                riderPositionLabel.text = followedRider is not { NetRank: >= 0 } ? "-" : (followedRider.NetRank + 1).ToString();
                riderCountLabel.text = $"/ {updateResolver.NetRankRiderCount}";
            }

            // Every row is marked with -1 first; rows that AddOrUpdateRiderItem reaches receive
            // their index as the order, and rows still at -1 afterwards are removed below.
            foreach (var riderItem in riderItems) {
                riderItem.DisplayOrder = -1;
            }

            for (var i = 0; i < ridersToDisplay.Count; i++) {
                var rider = ridersToDisplay[i];
                var riderLevel = GetRiderLevel(rider);
                // Positive when the rider is behind the followed rider: followed at 1000 and rider
                // at 950 gives 50. Without a followed rider, 0 is used, so the value becomes the
                // rider's negated route distance.
                var distanceDifference = (followedRider?.RouteDistance ?? 0) - rider.RouteDistance;

                // The flags combine, so one rider can be followed, the leader and a friend at the
                // same time.
                var visualType = VisualRiderType.None;
                if (rider.Id == followedRiderId) {
                    visualType |= VisualRiderType.Followed;
                }

                if (rider.FirebaseUid == leaderFirebaseUid) {
                    visualType |= VisualRiderType.Leader;
                }

                if (rider is VirtualRider { RiderType: VirtualRiderType.MyPersonalBest }) {
                    visualType |= VisualRiderType.Pr;
                }

                if (rider is VirtualRider { RiderType: VirtualRiderType.SydenorVirtualPartner }) {
                    visualType |= VisualRiderType.Virtual;
                }

                if (IsFriend(rider)) {
                    visualType |= VisualRiderType.Friend;
                }

                if (rider is GhostRider) {
                    visualType |= VisualRiderType.Ghost;
                }

                if (rider is PacePartnerRider) {
                    visualType |= VisualRiderType.PacePartner;
                }

                if (rider is TutorialRider) {
                    visualType |= VisualRiderType.TutorialRider;
                }

                if (rider is SegmentRider segmentRider) {
                    // A segment rider gets one effort flag and one segment-type flag; an unknown
                    // segment type adds no flag.
                    visualType |= segmentRider.EffortType switch {
                        RouteSegmentEffortType.ChallengeSegmentEfforts => VisualRiderType.Pr | VisualRiderType.SegmentChallenger,
                        RouteSegmentEffortType.QueenOfTheMountain => VisualRiderType.SegmentQom,
                        RouteSegmentEffortType.KingOfTheMountain => VisualRiderType.SegmentKom,
                        RouteSegmentEffortType.ChallengeVirtualPartners => VisualRiderType.Virtual | VisualRiderType.SegmentChallenger,
                        _ => VisualRiderType.Virtual | VisualRiderType.SegmentUser,
                    };
                    visualType |= segmentRider.SegmentType switch {
                        RouteSegmentType.Climb => VisualRiderType.SegmentClimb,
                        RouteSegmentType.Sprint => VisualRiderType.SegmentSprint,
                        RouteSegmentType.Rolling => VisualRiderType.SegmentRolling,
                        _ => default,
                    };
                }

                // If the rider is a net rider use its reality level and trainer type for the player LOD
                var realityLevel = 1f;
                // Riders that are neither net riders nor the main route rider keep a reality level
                // of 1 and an unknown trainer type.
                var trainerType = NetRiderTrainerType.Unknown;

                // If we use the main rider (non net rider) we can use our device set to determine our own trainer type
                if (rider is NetRider netRider) {
                    realityLevel = (float)netRider.RealityLevel;
                    trainerType = netRider.TrainerType;
                } else if (rider.Id == updateResolver.MainRiderId && rider is RouteRider mainRider) {
                    realityLevel = (float)mainRider.RealityLevel;
                    // For the local rider, the trainer type comes from the bike device set rather
                    // than from network data.
                    trainerType = deviceSetManager.BikeDeviceSet.ToTrainerType().ToNetRiderTrainerType();
                }

                AddOrUpdateRiderItem(rider, i, distanceDifference, visualType, riderLevel, realityLevel, trainerType);
            }

            // Remove the riders that shouldn't be displayed.
            foreach (var item in riderItems.Where(x => x.DisplayOrder < 0).ToList()) {
                // Removed rows go to the pool only while it holds fewer than the display limit;
                // the rest are dropped. The loop below trims a pool that was filled when the limit
                // was higher.
                if (riderItemsPool.Count < riderDisplayLimit) {
                    riderItemsPool.Push(item);
                }
                RemoveRiderItem(item);
            }

            while (riderItemsPool.Count > riderDisplayLimit) {
                riderItemsPool.Pop();
            }

            // riderItems is in insertion order here, so the rows and the visual tree still need to
            // be put in display order.
            SortRiders();
        }

        private void AddOrUpdateRiderItem(IRouteRider rider, int order, double distanceDifference, VisualRiderType visualType, CareerLevelViewModel careerLevel, float realityLevel, NetRiderTrainerType trainerType) {
            // Matching by rider id keeps a rider's row, and any kudos animation on it, across
            // updates.
            var existingRider = riderItems.FirstOrDefault(r => r.Rider.Id == rider.Id);
            if (existingRider != null) {
                existingRider.UpdateRider(rider, OtherRidersPowerUnit, order, distanceDifference, visualType, careerLevel, realityLevel, trainerType, rideScreenVariant);
                return;
            }

            // A pooled row is reattached to the list because RemoveRiderItem had detached it from
            // the hierarchy.
            if (riderItemsPool.Count > 0) {
                var item = riderItemsPool.Pop();
                item.UpdateRider(rider, OtherRidersPowerUnit, order, distanceDifference, visualType, careerLevel, realityLevel, trainerType, rideScreenVariant);
                riderItems.Add(item);
                list.Add(item.Root);
                return;
            }

            var itemRoot = riderTemplate.CloneTree();
            itemRoot.style.flexShrink = 0; // template root defaults to a flex-basis of 10k units which messes up the repeated list rendering

            var newItem = new NearbyRiderListItem(itemRoot, rider, OtherRidersPowerUnit, order, distanceDifference, visualType, careerLevel, riderClicked, realityLevel, trainerType, rideScreenVariant);
            riderItems.Add(newItem);
            list.Add(newItem.Root);
        }

        private void RemoveRiderItem(NearbyRiderListItem? item) {
            if (item == null) {
                return;
            }
            // The kudos animation is reset before detaching, so a pooled row starts with no
            // animation when it is reused.
            item.ResetKudosAnimation();
            item.Root.RemoveFromHierarchy();
            riderItems.Remove(item);
        }

        private void SortRiders() {
            // Sorts the rows by the order from this update, then stores each row's index in its
            // root's userData as the key for sorting the visual tree.
            riderItems.Sort((a, b) => a.DisplayOrder.CompareTo(b.DisplayOrder));

            // avoid reordering the visual tree if it's already in the correct order
            var needsReorder = false;
            for (var i = 0; i < riderItems.Count; i++) {
                riderItems[i].Root.userData = i;
                if (list.ElementAt(i) != riderItems[i].Root)
                    needsReorder = true;
            }

            if (needsReorder) {
                // The comparer assumes every child of list is a row root whose userData was set
                // just above.
                list.Sort((l, r) => {
                    var lIndex = (int)l.userData!;
                    var rIndex = (int)r.userData!;

                    return lIndex.CompareTo(rIndex);
                });
            }
        }

        private CareerLevelViewModel GetRiderLevel(IRider rider) {
            // Maps the rider's career level index to the level view model shown in its row.
            return careerManager.GetLeveViewModelByIndex(rider.CareerLevelIndex);
        }

        private bool IsFriend(IRider rider) {
            return currentUserFriendIds != null && currentUserFriendIds.Contains(rider.FirebaseUid);
        }

        void ICustomizableEditation.OnCustomizeEdit() {
            var customizationScreen = UitkScreensManager.Instance.InstantiateScreen<NearbyRidersWidgetCustomizeScreen>();
            void MockInit() => ((ICustomizableMock)this).MockInit(rideScreenVariant);
            customizationScreen.Init(rideScreenVariant, MockInit);
            Screens.Push(customizationScreen);
        }

        void ICustomizableEditation.OnCustomizeReset() {
            // Resetting the customization only restores the indicator unit to power per weight.
            customizationManager.SetNearbyRidersWidget(rideScreenVariant, x => x.IndicatorUnit = OtherRidersPowerUnit.PowerPerWeight);
        }

        void ICustomizableAffected.OnCustomizeUpdate() {
            SparseUpdate();
        }

        void IHandle<KudosReceivedMessage>.Handle(KudosReceivedMessage kudosReceivedMessage) {
            // Kudos are ignored when the local settings turn them off. Otherwise only a row
            // showing a net or real rider whose uid matches the sender plays the animation.
            if (!userSettingsManager.GetLocalSettings().KudosEnabled) {
                return;
            }
            riderItems.FirstOrDefault(r => r.Rider.FirebaseUid == kudosReceivedMessage.SenderFirebaseUid && r.Rider is NetRider or RealRider)?.SignalKudos(kudosReceivedMessage.Type);
        }

        void ICustomizableMock.MockInit(RideScreenVariant variant) {
            // Setting mockMode and clearing updateResolver both make SparseUpdate return early, so
            // live data no longer overwrites the mock list.
            mockMode = true;
            rideScreenVariant = variant;
            riderItems.Clear();
            list.Clear();
            updateResolver = null;

            raceLine.SetDisplay(false);
            friendsButton.SetDisplay(true);
            // Fixed sample values fill the labels, and the friends button ignores pointer input so
            // the mock filter cannot be toggled.
            friendsButtonLabel.text = I18n.Get("RideScreenNumberOfFriends", 2).ToUpper();
            friendsButton.pickingMode = PickingMode.Ignore;
            titleLabel.text = I18n.Get("RideScreenNumberOfRiders", 17).ToUpper();
            titleLabel.SetDisplay(true);

            MockReloadRiders();
        }

        public void MockReloadRiders(int? maxRiders = null) {
            void ReloadAfterDelay() => MockReloadRidersInternal(maxRiders);
            // The earlier geometry callback is unregistered first so that repeated calls do not
            // stack reloads. The new one rebuilds the mock rows whenever layout changes, because
            // the row limit depends on the resolved heights.
            if (mockReloadCallback != null) {
                Root.UnregisterCallback(mockReloadCallback, TrickleDown.NoTrickleDown);
            }
            mockReloadCallback = _ => ReloadAfterDelay();
            Root.RegisterCallback(mockReloadCallback, TrickleDown.NoTrickleDown);
            ReloadAfterDelay();
        }
        
        private void MockReloadRidersInternal(int? maxRiders) {
            // A copy is iterated because RemoveRiderItem removes from riderItems. These rows are
            // not returned to the pool.
            riderItems.ToList().ForEach(RemoveRiderItem);

            var riderCount = maxRiders ?? this.RiderDisplayLimit;
            // Example with 5 riders: index 2 is followed, riders 0 and 1 get -562 and -43 (ahead),
            // and riders 3 and 4 get 2 and 1150 (behind).
            var followedRiderIndex = riderCount / 2;
            

            var maxDistanceDifferences = new[] {0.0f, 43f, 562f, 618f, 1172f, 1311f, 1523f, 1685f, 1688f};
            var minDistanceDifferences = new[] {0.0f, 2f, 1150f, 1382f, 1390f, 1420f, 1421f, 1800f, 2500f};
            for (var i = 0; i < riderCount; ++i) {
                var rider = new NearbyRidersListMockRider(i, main: i == followedRiderIndex);
                if (i < followedRiderIndex) {
                   AddOrUpdateRiderItem(rider,i, -maxDistanceDifferences[followedRiderIndex - i], VisualRiderType.None, GetRiderLevel(rider), 1.0f, NetRiderTrainerType.SmartTrainer);
                }
                else if (i == followedRiderIndex) {
                    AddOrUpdateRiderItem(rider, i, 0, VisualRiderType.Followed, GetRiderLevel(rider), 1.0f, NetRiderTrainerType.SmartTrainer);
                }
                else {
                    AddOrUpdateRiderItem(rider, i, minDistanceDifferences[i - followedRiderIndex], VisualRiderType.None, GetRiderLevel(rider), 1.0f, NetRiderTrainerType.SmartTrainer);
                }
            }
        }
    }

}
