/*
 * Draws a route's elevation profile into a UI Toolkit element, overlays pins for other riders or
 * clusters, the group-ride leader, splits and climbs, and keeps distance and climb progress labels
 * current. The constructor looks up the required elements and pin templates and hooks drawing.
 * Init stores the route and controllers, precomputes the profile samples, and starts SparseUpdate
 * on a timer. DrawRouteProfile builds the mesh and sets routeProfileMapper, which turns a route
 * distance into a pixel position; every pin, marker and teleport update waits for that mapper.
 * Dragging the main rider marker, or moving it by keyboard, passes a target distance to the
 * teleport callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Multiplayer.Message;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.RouteClimbs;
using Sydenor.Backend.Route.RouteClimbs.Model;
using Sydenor.Backend.Route.RouteSegments;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.UIToolkit.Common.Graph;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.Training.Climbs;
using Sydenor.UI.Training.Extensions;
using Sydenor.UI.Training.RouteSegments;
using Sydenor.UI.Training.Splits;
using UnityEngine;
using UnityEngine.UIElements;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;

// ReSharper disable RedundantDelegateCreation
// ReSharper disable ArrangeRedundantParentheses
// ReSharper disable MergeCastWithTypeCheck
// ReSharper disable SwitchStatementHandlesSomeKnownEnumValuesWithDefault
// ReSharper disable LocalVariableHidesMember

namespace Sydenor.UI.UIToolkit.Training.Profile
{
    public class RouteProfileWidget : UitkTemplateScript,
        ITrainingScreenWidget,
        ICustomizableMock,
        IHandle<UserSettingsLocalChangedMessage>,
        IHandle<UserSettingsRemoteChangedMessage>,
        IHandle<UserBannedMessage>
    {
        /// <summary>
        /// Class added to the manipulator while a pointer drag runs and toggled by submit for
        /// keyboard moves; drag end and blur remove it.
        /// </summary>
        private const string RiderPinManipulatorActiveClassName = "manipulating";
        /// <summary>
        /// SparseUpdate period, so pins and labels refresh four times a second rather than every
        /// frame.
        /// </summary>
        private const int UpdateIntervalMs = 250;
        /// <summary>
        /// Sample budget passed to PrepareRouteProfileSamples; the length of drawData, and so
        /// sampleCount in drawing and in the mapper, comes from that result.
        /// </summary>
        private const int MaxRouteSamplePoints = 377;
        /// <summary>
        /// Fraction of the whole route moved per keyboard step: on a 20 000 m route each left or
        /// right press shifts the rider 200 m.
        /// </summary>
        private const float NavigationTeleportDistance = 0.01f;
        private const float BottomMargin = 48f;
        private const float GraphLineThickness = 8f;
        /// <summary>
        /// The segment line uses the main line's thickness and sits below it by thickness plus
        /// spacing, 8 + 4 = 12 px.
        /// </summary>
        private const float RouteSegmentLineThickness = GraphLineThickness;
        private const float RouteSegmentLineSpacing = GraphLineThickness / 2f;

        /// <summary>
        /// Templates taken from the placeholder pins in the UXML before the constructor clears
        /// those containers; each pin is a fresh clone of one of these.
        /// </summary>
        private readonly VisualTreeAsset riderPinAsset;
        private readonly VisualTreeAsset clusterPinAsset;
        private readonly VisualTreeAsset splitPinAsset;
        private readonly VisualTreeAsset climbPinAsset;

        private readonly VisualElement graph;
        private readonly VisualElement otherRiders;
        private readonly VisualElement routeSplits;
        private readonly VisualElement routeClimbs;
        private readonly VisualElement leaderPin;

        private readonly VisualElement playerPositionMarker;
        private readonly VisualElement playerPositionHead;
        private readonly VisualElement playerPositionTail;
        private readonly VisualElement playerManipulator;
        /// <summary>
        /// Set from the first drag event until drag end; while true SparseUpdate leaves the marker
        /// alone so the drag preview is not overwritten.
        /// </summary>
        public bool DraggingPlayerPosition { get; private set; }

        private readonly Label distanceCompleteLabel;
        private readonly Label distanceLeftLabel;
        private readonly Label climbCompleteLabel;
        private readonly Label climbLeftLabel;

        private RouteDetail route;
        private IReadOnlyList<RouteSegment> routeSegments;
        private IReadOnlyList<RouteClimb> routeClimbData;
        private RidersUpdateResolver ridersResolver;
        private SplitsController splitsController;
        private RouteSegmentsController routeSegmentsController;
        /// <summary>
        /// Receives the target route distance in meters; called on drag end and on every keyboard
        /// step.
        /// </summary>
        private readonly Action<double> mainRiderTeleport;
        /// <summary>
        /// Receives a rider Id; when null, other-rider pins are not made clickable.
        /// </summary>
        private readonly Action<int> riderClicked;

        private bool shouldDisplaySplitPins;
        private bool shouldDisplayRouteSegments;
        /// <summary>
        /// teleportAllowed is the caller's permission; teleportEnabled also needs a main rider, and
        /// keyboardTeleportInProgress is toggled by submit and cleared on blur.
        /// </summary>
        private bool teleportAllowed;
        private bool teleportEnabled;
        private bool keyboardTeleportInProgress;

        private List<(float Y, Color color, Color routeSegmentColor, int sampleCount)> drawData;
        private string groupRideLeaderId;
        private bool focusModeEnabled;
        /// <summary>
        /// Built by DrawRouteProfile and null until the first successful draw, so pin and marker
        /// updates skip until the graph has been painted.
        /// </summary>
        private Func<float, Vector2> routeProfileMapper;
        private IRouteRider mainRider;
        /// <summary>
        /// Fallback when there is no main rider, so the marker and labels stay at the last shown
        /// distance.
        /// </summary>
        private double lastKnownRiderDistance;

        public RouteProfileWidget(VisualElement root, Action<double> changeMainRiderPosition, Action<int> onRiderClick = null) : base(root)
        {
            mainRiderTeleport = changeMainRiderPosition;
            riderClicked = onRiderClick;

            // AssertQ is used for every lookup, so the template must contain each named element.
            graph = root.AssertQ("RouteProfile");
            {
                otherRiders = graph.AssertQ("OtherRiders");
                riderPinAsset = otherRiders.AssertQ("RiderPin").GetTemplate();
                clusterPinAsset = otherRiders.AssertQ("ClusterPin").GetTemplate();

                leaderPin = graph.AssertQ("LeaderPin");

                routeSplits = graph.AssertQ("Splits");
                splitPinAsset = routeSplits.AssertQ("SplitPin").GetTemplate();

                routeClimbs = graph.AssertQ("Climbs");
                climbPinAsset = routeClimbs.AssertQ("ClimbPin").GetTemplate();

                playerPositionMarker = graph.AssertQ("PlayerPosition");
                {
                    playerPositionHead = playerPositionMarker.AssertQ("Head");
                    playerPositionTail = playerPositionMarker.AssertQ("Tail");
                    playerManipulator = playerPositionHead.AssertQ("ManipulatorTarget");
                }
            }

            var aside = root.AssertQ("ProgressInfo");
            {
                distanceCompleteLabel = aside.AssertQ<Label>("DistanceCompleteLabel");
                distanceLeftLabel = aside.AssertQ<Label>("DistanceLeftLabel");
                climbCompleteLabel = aside.AssertQ<Label>("ClimbCompleteLabel");
                climbLeftLabel = aside.AssertQ<Label>("ClimbLeftLabel");
            }

            // The leader pin stays hidden until UpdateGroupRideLeaderPin finds the leader, and
            // placeholder children are removed so only pins created at runtime appear.
            leaderPin.SetDisplay(false);
            otherRiders.Clear();
            routeSplits.Clear();
            routeClimbs.Clear();
            // Drawing happens through generateVisualContent, so MarkDirtyRepaint is what rebuilds
            // both the mesh and routeProfileMapper.
            graph.generateVisualContent += DrawRouteProfile;
            graph.RegisterCallback<GeometryChangedEvent>(OnGraphGeometryChanged);
            SetUpTeleportControl();
        }

        /// <summary>
        /// Must run before anything is drawn, since DrawRouteProfile returns early while route is
        /// null; it also starts the periodic SparseUpdate.
        /// </summary>
        public void Init(
            RouteDetail routeToSet,
            RidersUpdateResolver resolver,
            bool allowTeleport,
            RouteSegmentsController segmentsController,
            RouteClimbsController climbsController,
            string grLeaderId = null,
            SplitsController splitController = null,
            bool focusMode = false)
        {
            route = routeToSet;
            // Missing controllers become empty lists so later Count checks and loops need no null
            // tests.
            routeSegments = segmentsController?.Segments ?? new List<RouteSegment>();
            routeSegmentsController = segmentsController;
            routeClimbData = climbsController?.Climbs ?? new List<RouteClimb>();
            splitsController = splitController;
            ridersResolver = resolver;
            groupRideLeaderId = grLeaderId;
            focusModeEnabled = focusMode;
            // The lap count is the rounded ratio of total to lap distance, for example 30 000 m
            // over 10 000 m gives 3; with no lap distance it is 1.
            drawData = RouteGraphPainter.PrepareRouteProfileSamples(
                route.Geometry,
                routeSegments,
                MaxRouteSamplePoints,
                10,
                route.RouteOverview.LapDistanceMeters > 0
                    ? Mathf.RoundToInt((float)(route.RouteOverview.DistanceMeters / route.RouteOverview.LapDistanceMeters))
                    : 1,
                route.RouteOverview.LapDistanceMeters);

            lastKnownRiderDistance = 0;
            // Re-evaluates teleport against whatever main rider is already set.
            AllowTeleport(allowTeleport);

            // The leader is looked up at click time, so the click follows whichever rider
            // currently has that uid; nothing happens if the leader is absent.
            leaderPin.Clicked(() =>
            {
                var rider = ridersResolver?.GetRiderWithFirebaseUid(groupRideLeaderId);
                if (rider != null)
                {
                    riderClicked?.Invoke(rider.Id);
                }
            });

            // Split pins need a controller that is not a race and has splits enabled; with no
            // controller the comparison is null == false, which is false, so pins stay off.
            shouldDisplaySplitPins = splitsController?.IsRace == false && (splitsController?.AreSplitsEnabled ?? false);

            distanceCompleteLabel.text = Units.FormatDistance(0, UnitSystem);
            distanceLeftLabel.text = Units.FormatDistance(route.RouteOverview.DistanceMeters, UnitSystem);
            climbCompleteLabel.text = Units.FormatClimb(0, UnitSystem);
            climbLeftLabel.text = Units.FormatClimb(route.RouteOverview.AscendedMeters, UnitSystem);

            // Marker starts at the top-left corner until SparseUpdate places it.
            playerPositionMarker.style.left = 0;
            playerPositionMarker.style.top = 0;

            // One climb pin per climb in list order; UpdateClimbPins pairs pins with
            // routeClimbData by index, so count and order must match.
            foreach (var climb in routeClimbData)
            {
                var container = climbPinAsset.CloneTree();
                container.style.position = Position.Absolute;
                container.style.left = 0;
                container.style.top = 0;

                container.AssertQ<VisualElement>("Head").style.backgroundImage =
                    new StyleBackground(RouteClimbsResources.GetIcon(climb.ClimbCategory));

                routeClimbs.Add(container);
            }

            // Forces a first draw so routeProfileMapper exists for the pin updates.
            graph.MarkDirtyRepaint();
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(UpdateIntervalMs));
        }

        /// <summary>
        /// A null rider or a free-ride rider clears the main rider, as does any rider that is not
        /// an IRouteRider; teleport is re-evaluated each time because it depends on having a main
        /// rider.
        /// </summary>
        public void SetRider(SydenorRider rider)
        {
            if (rider == null || rider is FreeRideRider)
            {
                mainRider = null;
                AllowTeleport(teleportAllowed);
                return;
            }

            mainRider = rider as IRouteRider;
            AllowTeleport(teleportAllowed);
        }

        /// <summary>
        /// Pin updates run first and each checks the mapper itself; rider and leader pins are
        /// skipped in focus mode or without a resolver.
        /// </summary>
        private void SparseUpdate()
        {
            UpdateSplitPins();
            UpdateClimbPins();
            if (ridersResolver != null && !focusModeEnabled)
            {
                UpdateGroupRideLeaderPin();
                UpdateOtherRidersPins(ridersResolver.SortedCluster);
            }

            if (routeProfileMapper == null)
            {
                return;
            }

            // Uses the last known distance when there is no main rider, then stores the value
            // used, narrowed to float.
            var mainRiderDistance = (float)(mainRider?.RouteDistance ?? lastKnownRiderDistance);
            lastKnownRiderDistance = mainRiderDistance;
            if (!DraggingPlayerPosition)
            {
                var playerRiderPos = routeProfileMapper(mainRiderDistance);

                playerPositionMarker.style.left = playerRiderPos.x;
                playerPositionMarker.style.top = playerRiderPos.y;
                // The tail runs from the marker to the bottom of the graph: content height 200 and
                // marker y 60 give a 140 px tail.
                playerPositionTail.style.height = graph.contentRect.height - playerRiderPos.y;
            }

            // Climb done is 0 when there is no main rider.
            var riderClimb = mainRider?.Route.GetClimb(mainRiderDistance) ?? 0d;
            distanceCompleteLabel.text = Units.FormatDistance(mainRiderDistance, UnitSystem);
            distanceLeftLabel.text = Units.FormatDistance(route.RouteOverview.DistanceMeters - mainRiderDistance, UnitSystem);
            climbCompleteLabel.text = Units.FormatClimb(riderClimb, UnitSystem);
            // Clamped so the climb left never shows a negative value.
            climbLeftLabel.text = Units.FormatClimb(Math.Max(route.RouteOverview.AscendedMeters - riderClimb, 0), UnitSystem);

            var canShowRouteSegments = routeSegmentsController?.CanShowRouteSegments ?? false;
            // Repaints only when segment visibility flips, since DrawRouteProfile reads
            // shouldDisplayRouteSegments to decide whether to draw the segment line.
            if (canShowRouteSegments != shouldDisplayRouteSegments)
            {
                shouldDisplayRouteSegments = canShowRouteSegments;
                graph.MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Shows the leader pin when the leader is found and hides the player's head when the main
        /// rider is the leader; if neither exists both Ids are null, compare equal, and the head is
        /// hidden too.
        /// </summary>
        private void UpdateGroupRideLeaderPin()
        {
            if (groupRideLeaderId == null || routeProfileMapper == null)
            {
                return;
            }

            var leaderRider = ridersResolver?.GetRiderWithFirebaseUid(groupRideLeaderId);
            leaderPin.SetDisplay(leaderRider != null);
            playerPositionHead.SetDisplay(leaderRider?.Id != mainRider?.Id);

            if (leaderRider != null)
            {
                var leaderPos = routeProfileMapper((float)leaderRider.RouteDistance);
                leaderPin.style.left = leaderPos.x;
                // Raised by half the line thickness, 4 px, so the pin sits on the center of the
                // drawn line.
                leaderPin.style.top = leaderPos.y - GraphLineThickness / 2;
            }
        }

        /// <summary>
        /// Rebuilds all other-rider pins on each call: a cluster of several riders gets a cluster
        /// pin labelled with its count, a single rider gets a plain pin tinted with its NetRider
        /// color.
        /// </summary>
        private void UpdateOtherRidersPins(IReadOnlyCollection<RidersCluster> clustersUpdate)
        {
            otherRiders.Clear();

            if (clustersUpdate == null || clustersUpdate.Count == 0 || routeProfileMapper == null)
            {
                return;
            }

            foreach (var cluster in clustersUpdate)
            {
                VisualElement pin;
                if (cluster.RidersCount > 1)
                {
                    pin = clusterPinAsset.CloneTree();
                    pin.AssertQ<Label>().text = $"{cluster.RidersCount}";
                }
                else
                {
                    pin = riderPinAsset.CloneTree();
                }

                // Each pin sits at the cluster's CenterDistance on the profile.
                var climbPos = routeProfileMapper((float)cluster.CenterDistance);
                pin.style.position = Position.Absolute;
                pin.style.left = climbPos.x;
                pin.style.top = climbPos.y - (GraphLineThickness / 2);

                otherRiders.Add(pin);
                VisualElement clickTargetFirstPass = null;

                if (cluster.RidersCount == 1)
                {
                    if (cluster.FirstRider is NetRider netRider)
                    {
                        clickTargetFirstPass = pin.AssertQ<VisualElement>("Pin");

                        clickTargetFirstPass.style.backgroundColor = netRider.GetNetRiderColor();
                    }
                }

                // The click target is the pin's "Pin" child; clicking a cluster reports its first
                // rider's Id.
                if (riderClicked != null)
                {
                    if (clickTargetFirstPass == null)
                    {
                        clickTargetFirstPass = pin.AssertQ<VisualElement>("Pin");
                    }

                    clickTargetFirstPass.focusable = true;
                    clickTargetFirstPass.pickingMode = PickingMode.Position;
                    clickTargetFirstPass.Clicked(() => riderClicked.Invoke(cluster.FirstRider.Id));
                }
            }
        }

        private void UpdateSplitPins()
        {
            // Cleared before every check so that turning splits off removes the pins on the next
            // update.
            routeSplits.Clear();

            if (splitsController == null)
            {
                return;
            }

            if (!shouldDisplaySplitPins)
            {
                return;
            }

            if (routeProfileMapper == null)
            {
                return;
            }

            var splits = splitsController.Splits;


            foreach (var split in splits)
            {
                var splitContainer = splitPinAsset.CloneTree();
                var splitPos = routeProfileMapper((float)split.DistanceMeters);
                splitContainer.style.position = Position.Absolute;
                splitContainer.style.left = splitPos.x;
                splitContainer.style.top = splitPos.y - GraphLineThickness / 2;
                routeSplits.Add(splitContainer);
            }
        }

        /// <summary>
        /// Unlike the other pins, climb pins are created once in Init and only moved here; a count
        /// mismatch with the climb data skips the update.
        /// </summary>
        private void UpdateClimbPins()
        {
            if (routeClimbData.Count == 0)
            {
                return;
            }

            if (routeProfileMapper == null)
            {
                return;
            }

            var climbPins = routeClimbs.ChildrenList();
            if (climbPins.Count != routeClimbData.Count)
            {
                return;
            }

            foreach (var (climb, climbPinElement) in routeClimbData.Zip(climbPins, (d, f) => (d, f)))
            {
                var climbPos = routeProfileMapper((float)climb.EndPointDistanceMeters);
                climbPinElement.style.left = climbPos.x;
                climbPinElement.style.top = climbPos.y - GraphLineThickness / 2;
            }
        }

        /// <summary>
        /// Returns without drawing, and without updating the mapper, when there is no route, the
        /// root is hidden, the geometry has fewer than 3 points, or the mapping rect is zero.
        /// </summary>
        private void DrawRouteProfile(MeshGenerationContext mgc)
        {
            if (route == null ||
                !Root.GetDisplay() ||
                route.Geometry == null ||
                route.Geometry.Count < 3)
            {
                return;
            }

            // Only yMin and height of this rect are used below, to normalize elevations.
            var routeGraphRect = RouteGraphPainter.GetRouteCanvasMapping(
                route.Geometry,
                (float)route.RouteOverview.DistanceMeters,
                graph.contentRect,
                GraphLineThickness,
                BottomMargin);

            if (routeGraphRect == Rect.zero)
            {
                return;
            }

            var rect = mgc.visualElement.contentRect;
            var sampleCount = drawData.Count;
            // Elevations are scaled to 0..1 and flipped so higher ground is nearer the top; with
            // height 100, 0 maps to 92 and 1 maps to 0, leaving room for the line thickness.
            var normalizedHeights = drawData.Select(x => (x.Y - routeGraphRect.yMin) / routeGraphRect.height);
            var yPositions = normalizedHeights
                .Select(x => rect.height - x * (rect.height - GraphLineThickness) - GraphLineThickness)
                .ToArray();
            // Samples are spread evenly across the width: with 377 samples, sample 188 lands at
            // 188/376, half the width.
            var xPositions = Enumerable.Range(0, sampleCount)
                .Select(i => i / (float)(sampleCount - 1) * rect.width)
                .ToArray();

            var pathDrawData = drawData.Select((x, i) => new RouteGraphPainter.RouteDrawData
            {
                X = xPositions[i],
                Y = yPositions[i],
                Color = x.color
            }).ToList();

            // Same points shifted down by 12 px, carrying each sample's segment color.
            var routeSegmentPathDrawData = drawData.Select((_, i) => new RouteGraphPainter.RouteDrawData
            {
                X = xPositions[i],
                Y = yPositions[i] + GraphLineThickness + RouteSegmentLineSpacing,
                Color = drawData[i].routeSegmentColor
            }).ToList();

            // The filled mesh is drawn before the line so the line appears on top of it.
            RouteGraphPainter.DrawRouteMesh(mgc, pathDrawData, 0.42f);
            RouteGraphPainter.DrawRouteLine(mgc, pathDrawData, GraphLineThickness);

            if (shouldDisplayRouteSegments)
            {
                RouteGraphPainter.DrawRouteLine(mgc, routeSegmentPathDrawData, RouteSegmentLineThickness);
            }

            // The closure captures the position arrays from this draw, so it stays valid until the
            // next repaint replaces it. For 5000 m of a 10 000 m route with 377 samples, index is
            // 188, i0 is 188 and t is 0. Because t is not clamped, distances outside the route
            // extrapolate along the end segment.
            routeProfileMapper = distance =>
            {
                var index = distance / (float)route.RouteOverview.DistanceMeters * (sampleCount - 1);

                var i0 = Mathf.Clamp(Mathf.FloorToInt(index), 0, sampleCount - 2);
                var i1 = i0 + 1;

                var t = index - i0;
                var x = Mathf.Lerp(xPositions[i0], xPositions[i1], t);
                var y = Mathf.Lerp(yPositions[i0], yPositions[i1], t);

                return new Vector2(x, y);
            };
        }

        /// <summary>
        /// Sets the resolver's pin budget to one per 20 px, so 400 px wide gives 20; skipped before
        /// Init, when detached, or when the width is not yet valid.
        /// </summary>
        private void OnGraphGeometryChanged(GeometryChangedEvent evt)
        {
            if (ridersResolver == null || graph.panel == null || float.IsNaN(graph.contentRect.width) ||
                graph.contentRect.width <= 0)
            {
                return;
            }

            ridersResolver.PinOnProfileCount = graph.contentRect.width / 20f;
        }

        #region Teleport manipulator code

        /// <summary>
        /// Pointer drags go through CapturingPointerManipulator, and the keyboard path is submit to
        /// start or stop, left and right to move, and blur to cancel; the target stays hidden until
        /// AllowTeleport enables it.
        /// </summary>
        private void SetUpTeleportControl()
        {
            playerManipulator.SetDisplay(false);
            playerManipulator.AddManipulator(new CapturingPointerManipulator
            {
                OnDrag = OnRiderDrag,
                OnDragEnd = OnRiderDragEnd
            });

            playerManipulator.RegisterCallback<NavigationMoveEvent>(e =>
            {
                if (!teleportEnabled)
                {
                    return;
                }

                if (!keyboardTeleportInProgress)
                {
                    return;
                }

                // Other directions are not handled here and keep propagating to normal focus
                // navigation.
                if (e.direction != NavigationMoveEvent.Direction.Left &&
                    e.direction != NavigationMoveEvent.Direction.Right)
                {
                    return;
                }

                // Stops propagation so the move does not also shift focus away from the pin.
                e.StopPropagation();
                OnRiderNavDrag(e.direction == NavigationMoveEvent.Direction.Left);
            });

            playerManipulator.RegisterCallback<NavigationSubmitEvent>(e =>
            {
                if (!teleportEnabled)
                {
                    return;
                }

                e.StopPropagation();
                // Submit toggles keyboard mode, so a second submit ends it.
                keyboardTeleportInProgress = !keyboardTeleportInProgress;
                playerManipulator.EnableInClassList(RiderPinManipulatorActiveClassName,
                    keyboardTeleportInProgress);
            });

            playerManipulator.RegisterCallback<BlurEvent>(_ =>
            {
                keyboardTeleportInProgress = false;
                playerManipulator.EnableInClassList(RiderPinManipulatorActiveClassName,
                    keyboardTeleportInProgress);
            });
        }

        private void AllowTeleport(bool allow)
        {
            teleportAllowed = allow;
            // Teleport needs both permission and a route-following main rider.
            teleportEnabled = allow && mainRider != null;

            playerManipulator.SetDisplay(teleportEnabled);
        }

        /// <summary>
        /// Only previews the new position while dragging; the teleport itself happens in
        /// OnRiderDragEnd. The first call of a drag sets DraggingPlayerPosition and fires the
        /// drag-start analytic once.
        /// </summary>
        private void OnRiderDrag(Vector2 pos, Vector2 _)
        {
            if (mainRider == null)
            {
                return;
            }

            var dragStart = !DraggingPlayerPosition;
            DraggingPlayerPosition = true;
            playerManipulator.AddToClassList(RiderPinManipulatorActiveClassName);

            // Converts from the head's local space to graph space, so x can be read as a fraction
            // of the graph width.
            pos = playerPositionHead.ChangeCoordinatesTo(graph, pos);

            // With a 400 px graph, x 100 and a 20 000 m route this gives 5000 m, clamped to the
            // route.
            var distance =
                Math.Clamp(route.RouteOverview.DistanceMeters * (pos.x / graph.contentRect.width), 0,
                    route.RouteOverview.DistanceMeters);
            var profilePos = routeProfileMapper((float)distance);

            playerPositionMarker.style.left = profilePos.x;
            playerPositionMarker.style.top = profilePos.y;
            playerPositionTail.style.height = graph.contentRect.height - profilePos.y;

            if (dragStart)
            {
                (ParentScreen.AnalyticName + "/rider-pin").Fire($"drag/from/{distance:F0}");
            }
        }

        /// <summary>
        /// Ends the drag, clears the active class, and teleports to the dropped position using the
        /// same width-to-distance mapping as the drag preview.
        /// </summary>
        private void OnRiderDragEnd(Vector2 pos)
        {
            DraggingPlayerPosition = false;
            playerManipulator.RemoveFromClassList(RiderPinManipulatorActiveClassName);
            pos = playerPositionHead.ChangeCoordinatesTo(graph, pos);

            var distance =
                Math.Clamp(route.RouteOverview.DistanceMeters * (pos.x / graph.contentRect.width), 0,
                    route.RouteOverview.DistanceMeters);
            mainRiderTeleport(distance);

            (ParentScreen.AnalyticName + "/rider-pin").Fire($"drop/to/{distance:F0}");
        }

        /// <summary>
        /// Steps from the rider's current route distance, not the marker's position, clamps to the
        /// route, teleports at once, and moves the marker right away instead of waiting for
        /// SparseUpdate.
        /// </summary>
        private void OnRiderNavDrag(bool left)
        {
            var routeDistanceMeters = route.RouteOverview.DistanceMeters;
            var deltaDistance = left
                ? -NavigationTeleportDistance * routeDistanceMeters
                : NavigationTeleportDistance * routeDistanceMeters;

            var distance = mainRider?.RouteDistance ?? 0d;
            distance = Math.Clamp(distance + deltaDistance, 0, routeDistanceMeters);
            mainRiderTeleport(distance);

            var profilePos = routeProfileMapper((float)distance);
            playerPositionMarker.style.left = profilePos.x;
            playerPositionMarker.style.top = profilePos.y;
            playerPositionTail.style.height = graph.contentRect.height - profilePos.y;

            (ParentScreen.AnalyticName + "/rider-pin").Fire($"navigation-move/to/{distance:F0}");
        }

        #endregion

        #region Mock

        /// <summary>
        /// Fills the widget with the mock store's route as a single lap with no segments, plus four
        /// fixed rider clusters, one of them holding 4 riders.
        /// </summary>
        void ICustomizableMock.MockInit(RideScreenVariant variant)
        {
            route = CustomizationMockDataStore.Route;
            routeSegments = new List<RouteSegment>();
            drawData = RouteGraphPainter.PrepareRouteProfileSamples(route.Geometry, routeSegments,
                MaxRouteSamplePoints, 10, 1, 0d);

            graph.MarkDirtyRepaint();

            var distance = (float)route.RouteOverview.DistanceMeters;
            var otherRidersPins = new[]
            {
                new RidersCluster(1, distance * 0.1f, distance * 0.1f),
                new RidersCluster(1, distance * 0.33f, distance * 0.33f),
                new RidersCluster(4, distance * 0.55f, distance * 0.6f),
                new RidersCluster(1, distance * 0.77f, distance * 0.77f)
            };

            // Repositions the pins after every geometry change as well as once now.
            Root.RegisterCallback<GeometryChangedEvent>(evt => { _ = WaitAndUpdatePinsOnce(); });
            _ = WaitAndUpdatePinsOnce();
            return;

            // Move the pin only after the proper geometry is computed
            async Task WaitAndUpdatePinsOnce()
            {
                // Polls every 10 ms until the element is attached and a draw has built the mapper.
                while (Root.panel == null || routeProfileMapper == null)
                {
                    await Task.Delay(10);
                }

                var playerRiderPos = routeProfileMapper(distance * 0.2f);

                playerPositionMarker.style.left = playerRiderPos.x;
                playerPositionMarker.style.top = playerRiderPos.y;
                playerPositionTail.style.height = graph.contentRect.height - playerRiderPos.y;
                UpdateOtherRidersPins(otherRidersPins);
            }
        }

        #endregion

        #region Message handling

        void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage message)
        {
            // Only a message carrying a ShowSplitInfo value changes the flag; the next
            // SparseUpdate adds or removes the pins.
            shouldDisplaySplitPins = message?.Data?.ShowSplitInfo ?? shouldDisplaySplitPins;
        }

        void IHandle<UserSettingsRemoteChangedMessage>.Handle(UserSettingsRemoteChangedMessage message)
        {
            if (message?.Data == null)
            {
                return;
            }

            // Requests a repaint, which also rebuilds routeProfileMapper.
            graph.MarkDirtyRepaint();
        }

        void IHandle<UserBannedMessage>.Handle(UserBannedMessage message)
        {
            if (message == null)
            {
                return;
            }

            // Requests a repaint whenever a ban message arrives.
            graph.MarkDirtyRepaint();
        }

        #endregion
    }
}
