/*
 * Draws the training altitude chart: a centered row with the route name and gained and remaining
 * distance and climb, pins for the followed rider, the group leader and rider clusters, shaded
 * spans for multi-rider clusters, segment overlays and, in time trials, split markers. Every
 * placement maps route meters to x as distance / routeLength times the chart width, and altitude
 * to y through NormalizedAltitudeFast. Pins and cluster spans are pooled in stacks and reused as
 * the cluster list changes between UpdatePins calls. The followed-rider update stores distance and
 * climb in fields so UpdateUnits can reformat them later, and dragging the main pin feeds distance
 * requests back through the controller.
 */
using Consts = Sydenor.UI.Common.Consts;
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.Utils;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;
using Units = Sydenor.Backend.Utils.Units;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class TrainingAltitudeChartView : Common.AltitudeChart.AltitudeChartView
    {
        private new static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private const string AltitudeChartMaterialPath = "Materials/AltitudeChart/TrainingAltitudeChart";
        private const string ClusterSegmentMaterialPath = "Materials/AltitudeChart/TrainingAltitudeClusterSegment";
        private const string StravaSegmentMaterialPath = "Materials/AltitudeChart/TrainingAltitudeStravaSegment";
        private const string ClimbIcon = "Images/Icons/icon-climb-new";
        private const string LengthIcon = "Images/Icons/icon-dist-new";
        private const float LabelCompensationOffset = 5;

        /// <summary>
        /// Null until ShowSplitMarkers runs for a time trial, and UpdateSplits does nothing while
        /// it is null.
        /// </summary>
        IReadOnlyList<RouteSplitData> routeSplits;

        /// <summary>
        /// In-use pins, where index i belongs to clusters[i] from the last UpdatePins call. The
        /// pool below holds deactivated pins ready for reuse.
        /// </summary>
        List<RiderPinViewBase> groupPins = new List<RiderPinViewBase>();
        Stack<RiderPinViewBase> groupPinsPool = new Stack<RiderPinViewBase>();

        /// <summary>
        /// In-use spans, one per cluster with more than one rider, packed in cluster order. The
        /// pool holds hidden spans for reuse.
        /// </summary>
        List<UIRawImage> groupSegment = new List<UIRawImage>();
        Stack<UIRawImage> groupSegmentPool = new Stack<UIRawImage>();

        /// <summary>
        /// These overlays are neither pooled nor removed here. Their UvRect holds the normalized
        /// start and width, which LayoutChildren turns into pixel size and position.
        /// </summary>
        List<UIRawImage> stravaSegments = new List<UIRawImage>();

        /// <summary>
        /// Created in Initialize in the order clusters, pins, splits. Under Unity UI sibling order,
        /// pins therefore draw over spans, and split markers draw over pins.
        /// </summary>
        UIRect splitsRect;
        UIRect pinsRect;
        UIRect clustersRect;

        UILabel routeNameLabel;
        Material clusterSegmentMat, stravaSegmentMat;
        UILabel gainedDistanceLabel;
        UILabel gainedClimbLabel;
        UIImageLabel remainingDistanceLabel;
        UIImageLabel remainingClimbLabel;

        /// <summary>
        /// Values are kept in meters so UpdateUnits can reformat them when the unit system changes
        /// without a new rider update.
        /// </summary>
        double mainRiderDistance;
        double gainedClimb;
        double remainingDistance;
        double remainingClimb;

        IReadOnlyList<RidersCluster> clusters;

        /// <summary>
        /// While true, UpdateGroupLeaderPin returns before moving the leader pin, so the pin stays
        /// where it was during a drag.
        /// </summary>
        public bool MainRiderDragging { get; set; }
        public MainRiderPinTrainingView MainRiderPin { get; private set; }
        public GroupRideLeaderPinView GroupLeaderPin { get; private set; }
        public System.Action MainRiderPinCreated { get; set; }
        /// <summary>
        /// Set on each followed-rider update. While true, pin drags produce no distance change.
        /// </summary>
        public bool MainRiderAtFinish { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            Height = 100;

            clustersRect = UIRect.Create<UIRect>(transform, "clustersRect");
            pinsRect = UIRect.Create<UIRect>(transform, "pinsRect");
            splitsRect = UIRect.Create<UIRect>(transform, "splitsRect");

            routeNameLabel = LabelFactory.Create(transform, 16, Consts.FontTypeFace.Proportional);
            routeNameLabel.name = "routeNameLabel";
            routeNameLabel.Color = Consts.Colors.White;
            routeNameLabel.EnableWordWrapping = false;

            gainedDistanceLabel = LabelFactory.Create(transform, 16, Consts.FontTypeFace.Monospaced);
            gainedDistanceLabel.name = "gainedDistanceLabel";
            gainedDistanceLabel.Color = Consts.Colors.White;
            gainedDistanceLabel.EnableWordWrapping = false;
            
            gainedClimbLabel = LabelFactory.Create(transform, 16, Consts.FontTypeFace.Monospaced);
            gainedClimbLabel.name = "gainedClimbLabel";
            gainedClimbLabel.Color = Consts.Colors.White;
            gainedClimbLabel.EnableWordWrapping = false;

            // The remaining-value labels carry an icon and are dimmed to White50, which sets them
            // apart from the white gained labels.
            remainingDistanceLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(LengthIcon),
                                                              string.Empty, 16, Consts.FontTypeFace.Monospaced);
            remainingDistanceLabel.name = "remainingDistanceLabel";
            remainingDistanceLabel.Image.Size = new Vector2(18, 10);
            remainingDistanceLabel.Label.Color = Consts.Colors.White50;
            remainingDistanceLabel.Image.Color = Consts.Colors.White50;
            remainingDistanceLabel.Label.EnableWordWrapping = false;

            remainingClimbLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(ClimbIcon), string.Empty,
                                                           16, Consts.FontTypeFace.Monospaced);
            remainingClimbLabel.name = "remainingClimbLabel";
            remainingClimbLabel.Image.Size = new Vector2(17, 10);
            remainingClimbLabel.Label.Color = Consts.Colors.White50;
            remainingClimbLabel.Image.Color = Consts.Colors.White50;
            remainingClimbLabel.Label.EnableWordWrapping = false;

            // Loaded once and shared by every span and overlay created later.
            clusterSegmentMat = Resources.Load<Material>(ClusterSegmentMaterialPath);
            stravaSegmentMat = Resources.Load<Material>(StravaSegmentMaterialPath);
        }

        protected override IAltitudeChartController CreateController()
        {
            return AddComponent<TrainingAltitudeChartController>();
        }

        protected override Material GetAltitudeChartMaterial()
        {
            return Resources.Load<Material>(AltitudeChartMaterialPath);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            clustersRect.Size = Size;
            pinsRect.Size = Size;
            splitsRect.Size = Size;

            // Sums the four value labels plus three 15-unit gaps between them (15 + 30). Adding
            // the name and its 45-unit gap gives the row width, which is then centered. For
            // example, with a 200-wide name and four 60-wide labels, widths = 285 and totalWidth =
            // 530, so the name starts at CenterX - 265.
            var widths = gainedDistanceLabel.Width + remainingDistanceLabel.Width + gainedClimbLabel.Width +
                remainingClimbLabel.Width + 15 + 30;
            var totalWidth = routeNameLabel.Width + 45 + widths;

            routeNameLabel.Left = CenterX - totalWidth / 2;

            routeNameLabel.Bottom = Height - 10;

            gainedDistanceLabel.CenterY = routeNameLabel.CenterY;
            gainedClimbLabel.CenterY = routeNameLabel.CenterY;
            remainingDistanceLabel.CenterY = routeNameLabel.CenterY;
            remainingClimbLabel.CenterY = routeNameLabel.CenterY;

            // Each label starts where the previous one ends, so the row's actual extent matches
            // totalWidth above.
            gainedDistanceLabel.Left = routeNameLabel.Right + 45;
            remainingDistanceLabel.Left = gainedDistanceLabel.Right + 15;
            gainedClimbLabel.Left = remainingDistanceLabel.Right + 15;
            remainingClimbLabel.Left = gainedClimbLabel.Right + 15;
            
            // Converts each overlay's normalized UvRect into pixels. The x position is the span's
            // center because the pivot x is 0.5. For example, x 0.2 and width 0.1 on a 1000-wide
            // chart give a 100-wide overlay centered at 250.
            foreach (var segment in stravaSegments)
            {
                segment.Size = new Vector2(segment.UvRect.width * Size.x, Size.y);
                segment.Position = new Vector2((segment.UvRect.x + segment.UvRect.width * 0.5f) * Size.x, 0);
            }

            // Split markers depend on Width and Height, so they are re-placed on every layout
            // pass.
            UpdateSplits();
        }

        public override void SetRoute(RouteDetail route, bool timeTrial = false)
        {
            base.SetRoute(route, timeTrial);
            SetRouteLabel(route);
            SetValueLabels(route);

            // ShowSplitMarkers waits one frame before storing the splits and placing markers.
            if (timeTrial)
                StartCoroutine(ShowSplitMarkers(route.Splits));

            // Label widths have just changed, so the row must be re-centered.
            NeedsLayoutChildren = true;
        }

        void SetValueLabels(RouteDetail route)
        {
            // Gained and remaining labels both start with the route totals. The first
            // UpdateFollowedRiderPin call replaces them with values derived from the rider's
            // distance.
            gainedClimbLabel.Text = Units.FormatClimb(route.RouteOverview.AscendedMeters, Controller.UnitSystem);
            gainedDistanceLabel.Text = Units.FormatDistance(route.RouteOverview.DistanceMeters, Controller.UnitSystem);

            remainingClimbLabel.Text = Units.FormatClimb(route.RouteOverview.AscendedMeters, Controller.UnitSystem);
            remainingDistanceLabel.Text = Units.FormatDistance(route.RouteOverview.DistanceMeters, Controller.UnitSystem);

            // TrimSize fits each width to its text, and the 5-unit LabelCompensationOffset then
            // pads it. For the image labels, only the inner Label is widened. The padded widths
            // feed the row sum in LayoutChildren.
            gainedDistanceLabel.TrimSize();
            gainedClimbLabel.TrimSize();
            remainingDistanceLabel.TrimSize();
            remainingClimbLabel.TrimSize();

            remainingDistanceLabel.Label.Width += LabelCompensationOffset;
            remainingClimbLabel.Label.Width += LabelCompensationOffset;
            gainedDistanceLabel.Width += LabelCompensationOffset;
            gainedClimbLabel.Width += LabelCompensationOffset;
            
            // Remaining text hugs its icon on the left, while gained text is pushed to the right
            // edge of its padded width.
            remainingClimbLabel.Label.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            remainingDistanceLabel.Label.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            gainedClimbLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Right;
            gainedDistanceLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Right;
        }

        void SetRouteLabel(RouteDetail route)
        {
            routeNameLabel.Text = route.RouteOverview.Name;
            routeNameLabel.TrimSize();
            routeNameLabel.Width += LabelCompensationOffset;
            routeNameLabel.Height += 2;
        }

        /// <summary>
        /// Only the text changes here. Widths stay as trimmed in SetValueLabels and are not
        /// re-fitted.
        /// </summary>
        public void UpdateUnits()
        {
            gainedClimbLabel.Text = Units.FormatClimb(gainedClimb, Controller.UnitSystem);
            gainedDistanceLabel.Text = Units.FormatDistance(mainRiderDistance, Controller.UnitSystem);
            remainingClimbLabel.Text = Units.FormatClimb(remainingClimb, Controller.UnitSystem);
            remainingDistanceLabel.Text = Units.FormatDistance(remainingDistance, Controller.UnitSystem);
        }

        protected override double GetChartOffset() => 0.5;

        /// <summary>
        /// Reuses a pooled pin by reactivating it, or creates a white RiderPinView under pinsRect
        /// named after the current groupPins count. The caller adds the result to groupPins.
        /// </summary>
        RiderPinViewBase RequestPin()
        {
            if (groupPinsPool.Count > 0)
            {
                var pin = groupPinsPool.Pop();
                pin.Active = true;
                return pin;
            }

            var newPin = UIRect.Create<RiderPinView>(pinsRect.transform, $"{nameof(RiderPinView)} #{groupPins.Count}");
            newPin.Color = Color.white;
            return newPin;
        }

        /// <summary>
        /// Deactivated rather than destroyed, so RequestPin can return it later.
        /// </summary>
        void StorePin(RiderPinViewBase pin)
        {
            pin.Active = false;
            groupPinsPool.Push(pin);
        }

        /// <summary>
        /// Converts meters into fractions of the route length. For example, a 500 m overlay
        /// starting at 2000 m on a 10000 m route gets start 0.2 and width 0.05. Only the UvRect x
        /// and width are replaced, and its y and height are kept. Pixel sizing happens in
        /// LayoutChildren.
        /// </summary>
        public void CreateStravaLiveSegments(double segmentStart, double distance, string name)
        {
            var start = (float) (segmentStart / routeLength);
            var width = (float) (distance / routeLength);

            var segment = UIRect.Create<UIRawImage>(clustersRect.transform, $"Strava Segment {name}");
            segment.RawImageComponent.material = stravaSegmentMat;
            segment.RectTransform.pivot = new Vector2(0.5f, 1);
            segment.UvRect = new Rect(start, segment.UvRect.y, width, segment.UvRect.height);
            // Sharing the chart texture, with the UvRect selecting the region, makes the overlay
            // show the same slice of the profile it covers.
            segment.Texture = Texture;
            stravaSegments.Add(segment);
        }

        /// <summary>
        /// Same pooling as RequestPin, except that spans are toggled through Hidden and new ones
        /// get the cluster material, a top-centered pivot and the chart texture.
        /// </summary>
        UIRawImage RequestSegment()
        {
            if (groupSegmentPool.Count > 0)
            {
                var segment = groupSegmentPool.Pop();
                segment.Hidden = false;
                return segment;
            }

            var newSegment = UIRect.Create<UIRawImage>(clustersRect.transform, $"Cluster Segment #{groupSegment.Count}");
            newSegment.RawImageComponent.material = clusterSegmentMat;
            newSegment.RectTransform.pivot = new Vector2(0.5f, 1);
            newSegment.Texture = Texture;
            return newSegment;
        }

        void StoreSegment(UIRawImage segment)
        {
            segment.Hidden = true;
            groupSegmentPool.Push(segment);
        }

        public void UpdateFollowedRiderPin(IRouteRider rider)
        {
            // The pin is created lazily on the first update, in blue.
            if (MainRiderPin == null)
            {
                CreateMainRiderPin(Colors.Blue);
            }

            var routeDistance = rider.RouteDistance;
            // A NaN distance falls back to the last stored distance, which is 0 before any valid
            // update.
            if (double.IsNaN(routeDistance))
            {
                Log.Warn($"Rider distance is NaN, for {rider.GetType()}");
                routeDistance = mainRiderDistance;
            }

            // The pin is centered horizontally on the rider and its bottom sits on the profile
            // line. For example, 5000 m of a 10000 m route on an 800-wide chart with a 20-wide pin
            // gives x = 400 - 10 = 390.
            var mX = (float) (routeDistance / routeLength);
            var mY = (float) NormalizedAltitudeFast(routeDistance);
            MainRiderPin.Position = new Vector2(
                (mX * Size.x) - (MainRiderPin.Size.x / 2),
                Size.y * (1f - mY) - MainRiderPin.Size.y);

            MainRiderAtFinish = rider.IsAtFinish;
            mainRiderDistance = routeDistance;
            // Remaining climb is the route's total climb minus the climb up to the rider, so
            // gained plus remaining always equals routeClimb.
            gainedClimb = rider.Route.GetClimb(mainRiderDistance);
            remainingDistance = routeLength - mainRiderDistance;
            remainingClimb = routeClimb - rider.Route.GetClimb(mainRiderDistance);
            UpdateUnits();

            // Only spectators see the rider's own color. Otherwise the pin keeps the blue it was
            // created with.
            if (Controller.SpectatorMode)
            {
                MainRiderPin.PinColor = rider.UserColor;
            }

            // Moved to last sibling so the followed rider draws above every other pin.
            MainRiderPin.SetAsLastSibling();
        }

        public void UpdateGroupLeaderPin(IRouteRider rider)
        {
            if (GroupLeaderPin == null)
            {
                // The pin is created even while dragging, but it is positioned only after the drag
                // check below.
                GroupLeaderPin = UIRect.Create<GroupRideLeaderPinView>(pinsRect.transform, null);
            }

            if (MainRiderDragging)
            {
                return;
            }

            if (Controller.SpectatorMode)
            {
                var btn = GroupLeaderPin.GetComponent<Button>();
                if (btn == null)
                {
                    btn = GroupLeaderPin.AddComponent<Button>();
                }

                // Listeners are cleared first so repeated updates do not stack callbacks. The
                // lambda captures this call's rider, so a click reports the current leader's id.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => { Controller.RiderPinClickedAction?.Invoke(rider.FirebaseUid); });
            }

            var routeDistance = rider.RouteDistance;
            var mX = (float) (routeDistance / routeLength);
            var mY = (float) NormalizedAltitudeFast(routeDistance);

            GroupLeaderPin.Position = new Vector2(
                (mX * Size.x) - (GroupLeaderPin.Size.x / 2),
                Size.y * (1f - mY) - GroupLeaderPin.Size.y);

            GroupLeaderPin.SetColor(rider.UserColor);

            GroupLeaderPin.SetAsLastSibling();
        }

        /// <summary>
        /// The property keeps its reference. Once Unity has destroyed the object, the reference
        /// compares equal to null, so the next UpdateGroupLeaderPin creates a fresh pin.
        /// </summary>
        public void CleanGroupLeader()
        {
            if (GroupLeaderPin != null)
            {
                Destroy(GroupLeaderPin.gameObject);
            }
        }

        /// <summary>
        /// Matches pins to clusters by index, growing groupPins as needed. segmentIterator counts
        /// only multi-rider clusters, so spans stay packed. After the loop, surplus pins and spans
        /// go back to their pools.
        /// </summary>
        public void UpdatePins(IReadOnlyList<RidersCluster> clustersUpdate)
        {
            clusters = clustersUpdate;

            var size = Size;
            var segmentIterator = 0;
            for (var i = 0; i < clusters.Count; i++)
            {
                var cluster = clusters[i];
                var maxDistance = (float) (cluster.MaxDistance / routeLength);

                if (groupPins.Count <= i)
                {
                    groupPins.Add(RequestPin());
                }

                var pin = groupPins[i];
                if (Controller.SpectatorMode)
                {
                    var btn = pin.GetComponent<Button>();
                    if (btn == null)
                    {
                        btn = pin.AddComponent<Button>();
                    }

                    btn.onClick.RemoveAllListeners();
                    // cluster is declared inside the loop, so each pin's lambda reports its own
                    // cluster's first rider.
                    btn.onClick.AddListener(() => { Controller.RiderPinClickedAction?.Invoke(cluster.FirstRider.FirebaseUid); });
                }

                // A lone rider gets an icon chosen by rider type and sits at the cluster's
                // MaxDistance, which is its own position.
                if (cluster.RidersCount == 1)
                {
                    var firstRider = cluster.FirstRider;
                    switch (firstRider)
                    {
                        case GhostRider _ :
                            pin.SetIcon(RiderPinViewBase.IconType.Ghost);
                            pin.SetIconContent(firstRider.UserColor);
                            break;
                        case StravaRider stravaRider:
                            switch (stravaRider.EffortType)
                            {
                                case EffortType.Kom:
                                    pin.SetIcon(RiderPinViewBase.IconType.StravaKom);
                                    break;
                                case EffortType.Qom:
                                    pin.SetIcon(RiderPinViewBase.IconType.StravaQom);
                                    break;
                                case EffortType.Pr:
                                    pin.SetIcon(RiderPinViewBase.IconType.StravaPr);
                                    break;
                            }

                            pin.SetIconContent(Consts.Colors.Strava);
                            break;
                        default:
                            pin.SetIcon(RiderPinViewBase.IconType.Default);
                            pin.SetIconContent(firstRider.UserColor);
                            break;
                    }

                    var mY = (float) NormalizedAltitudeFast(cluster.MaxDistance);
                    pin.Position = new Vector2(
                        maxDistance * size.x - pin.Size.x / 2f,
                        size.y * (1f - mY) - pin.Size.y);
                }
                else
                {
                    // A group shows its rider count and a span from MinDistance to MaxDistance.
                    // For example, 3000 to 4000 m on a 10000 m route and an 800-wide chart gives
                    // fractions 0.3 and 0.4, an 80-wide span centered at 280 and a UV slice from
                    // 0.3 to 0.4. The pin sits over the midpoint's altitude, raised 3 more units.
                    pin.SetIcon(RiderPinViewBase.IconType.Default);
                    pin.SetTextContent(cluster.RidersCount);

                    if (groupSegment.Count == segmentIterator)
                    {
                        groupSegment.Add(RequestSegment());
                    }

                    var segment = groupSegment[segmentIterator];
                    var minDistance = (float) (cluster.MinDistance / routeLength);
                    segment.Size = new Vector2(
                        (maxDistance - minDistance) * size.x,
                        size.y);
                    segment.Position = new Vector2((minDistance + maxDistance) * size.x * 0.5f, 0);
                    segment.UvRect = new Rect(minDistance, segment.UvRect.y, maxDistance - minDistance,
                                              segment.UvRect.height);

                    var mY = (float) NormalizedAltitudeFast(
                        (cluster.MaxDistance + cluster.MinDistance) / 2.0);
                    pin.Position = new Vector2((maxDistance + minDistance) / 2f * size.x - pin.Size.x / 2f,
                                               size.y * (1f - mY) - pin.Size.y - 3);
                    segmentIterator++;
                }
            }

            // Always removes at index clusters.Count, so the list shrinks from that point until
            // its size equals the cluster count.
            while (clusters.Count < groupPins.Count)
            {
                StorePin(groupPins[clusters.Count]);
                groupPins.RemoveAt(clusters.Count);
            }

            // Spans past the last one used this pass are hidden and pooled in the same way.
            while (segmentIterator < groupSegment.Count)
            {
                StoreSegment(groupSegment[segmentIterator]);
                groupSegment.RemoveAt(segmentIterator);
            }
        }

        /// <summary>
        /// Inverse of the distance-to-x mapping. For example, position 400 on an 800-wide chart of
        /// a 10000 m route gives 5000 m.
        /// </summary>
        public double PositionToDistance(double position)
        {
            return routeLength * position / Width;
        }

        IEnumerator ShowSplitMarkers(IReadOnlyList<RouteSplitData> splits)
        {
            yield return null;
            routeSplits = splits;
            UpdateSplits();
        }

        /// <summary>
        /// Reuses existing children of splitsRect by index and creates a marker only when there are
        /// more splits than children.
        /// </summary>
        void UpdateSplits()
        {
            if (routeSplits == null)
                return;

            var t = splitsRect.transform;
            for (var i = 0; i < routeSplits.Count; i++)
            {
                var split = i < t.childCount
                    ? t.GetChild(i).GetComponent<AltitudeChartSplitMarker>()
                    : UIRect.Create<AltitudeChartSplitMarker>(t, null);

                // x is the split's fraction of the route times Width, and y is offset from the
                // chart's top. For example, with Height 100 and normalized altitude 0.6, y = 60 -
                // 100 + 5 = -35.
                split.transform.localPosition = new Vector3(
                    (float)(routeSplits[i].DistanceMeters / routeLength * Width),
                    (float) (Height * NormalizedAltitudeFast(routeSplits[i].DistanceMeters) - Height + 5), 0);
            }
        }

        void CreateMainRiderPin(Color mainRiderColor)
        {
            MainRiderPin = UIRect.Create<MainRiderPinTrainingView>(pinsRect.transform, null);
            MainRiderPin.PinColor = mainRiderColor;

            // The pin controller reports drags through MainRiderPinDistanceChangeAction, which
            // turns them into distance requests.
            var pinControler = MainRiderPin.GetComponent<MainRiderPinController>();
            pinControler.PerformDistanceChangeAction = MainRiderPinDistanceChangeAction;
            MainRiderPin.SetRiderPositionBarHeight(Height);

            // A dragger is attached only when the controller allows pin dragging. It receives this
            // chart so it can use chart geometry.
            if ((Controller as TrainingAltitudeChartController).AllowPinDrag)
            {
                MainRiderPin.AddComponent<MainRiderPositionDragger>().AltitudeChart = this;
            }

            MainRiderPinCreated?.Invoke();
        }

        /// <summary>
        /// The delta is a fraction of the route length. For example, at 5000 m on a 10000 m route,
        /// a delta of 0.02 requests 5200 m. Requests are dropped when the controller is not a
        /// training controller, dragging is off or the rider is at the finish.
        /// </summary>
        void MainRiderPinDistanceChangeAction(float routeDistanceDelta)
        {
            var chartController = Controller as TrainingAltitudeChartController;

            if (chartController == null) return;

            if (chartController.AllowPinDrag && !MainRiderAtFinish)
                chartController.MainRiderPositionChangedAction?.Invoke(
                    mainRiderDistance + chartController.RouteLength * routeDistanceDelta);
        }
    }
}
