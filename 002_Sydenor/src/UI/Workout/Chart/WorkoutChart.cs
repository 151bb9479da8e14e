/*
 * Shows the workout plot and, for distance workouts, a route profile strip along its bottom. It
 * reacts to pointer movement and to left, right, up and down input by picking one segment, showing
 * a SegmentLabel above it and drawing a full-opacity copy of that segment over the plot. Pointer
 * hover and directional navigation each keep a current and last segment index, where -1 means
 * none. Moving the pointer onto a segment ends navigation, and starting navigation clears the
 * hover indices. Input handlers are attached in OnEnable and removed in OnDisable, and the
 * per-segment overlay textures are cached until the rect changes size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Route.Tiles.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Sydenor.UI.Common.Consts.Measures.Workout.Chart;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutChart : BaseWorkoutChart<WorkoutPlot>
    {
        private SegmentLabel segmentLabel;
        private NavigationHighlightView segmentNavigationView;
        private UIRawImageView mouseHoverSegment;
        private UIRawImageView routeProfile;

        /// <summary>
        /// Each "last" index remembers the value that was last handled, so repeated events for the
        /// same segment do no work.
        /// </summary>
        private int lastMouseSegmentIndex = -1;
        private int currentMouseSegmentIndex = -1;
        private int lastNavigationSegmentIndex = -1;
        private int currentNavigationSegmentIndex = -1;

        /// <summary>
        /// Keyed by segment instance; each texture has the size of that segment's on-screen box, so
        /// the cache is cleared when dimensions change.
        /// </summary>
        private readonly Dictionary<WorkoutSegment, Texture2D> hoverGradientCache = new();

        private BaseScreen parentScreen;

        private bool ParentScreenOnTop
        {
            // Looks up the parent screen once and reuses it; the result is false when there is no
            // BaseScreen parent or that screen is not on top.
            get { return (parentScreen ??= GetComponentInParent<BaseScreen>()) is { IsOnTop: true }; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            segmentLabel = Create<SegmentLabel>(transform);
            segmentLabel.name = "segmentLabel";
            segmentLabel.Top = 24;
            segmentLabel.Active = false;

            // Created before indicatorView is moved to last sibling, so the indicator renders
            // above the segment overlay.
            mouseHoverSegment = Create<UIRawImageView>(transform, "mouseHoverSegment");

            indicatorView.SetAsLastSibling();

            routeProfile = Create<UIRawImageView>(transform, "routeProfile");
            // The texture size is fixed and does not change; LayoutChildren stretches the view to
            // the plot's width and aligns it to the plot's bottom.
            routeProfile.RawImage.Texture = new Texture2D(1480, 160, TextureFormat.RGBA32, true);
            routeProfile.Height = 160;
            routeProfile.Active = false;
        }


        protected override void OnEnable()
        {
            base.OnEnable();

            // Handlers are attached only while enabled and removed in OnDisable, so a disabled
            // chart does not respond to input.
            InputController.Instance.PointMove += OnMousePositionChange;

            InputController.Instance.Left += NavigateLeft;
            InputController.Instance.Right += NavigateRight;
            InputController.Instance.Up += NavigateUp;
            InputController.Instance.Down += NavigateDown;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            InputController.Instance.PointMove -= OnMousePositionChange;

            InputController.Instance.Left -= NavigateLeft;
            InputController.Instance.Right -= NavigateRight;
            InputController.Instance.Up -= NavigateUp;
            InputController.Instance.Down -= NavigateDown;
        }

        protected override float GeneratePlot(int width, int weight)
        {
            // Distance-based workouts get a route profile texture coloured from the workout
            // segments; other workout types hide the strip.
            if (workoutData.DurationType == ArApp.Bff.Model.Response.DurationContractType.Distance)
            {
                var colorProvider = new TileRouteProfileGenerator.WorkoutColorProvider(
                    workoutData.Segments, userFtp, userWeight);

                TileRouteProfileGenerator.CreateProfileTexture(routeProfile.RawImage.Texture as Texture2D,
                    6,
                    workoutData.RouteGeometry, workoutData.RouteAscendedMeters, colorProvider);

                routeProfile.Active = true;
            }
            else
            {
                routeProfile.Active = false;
            }


            // Moved to last sibling so the segment label renders above the plot and the route
            // profile.
            segmentLabel.SetAsLastSibling();
            // The plot is drawn with this reduced maximum alpha, while GetOrCreateHoverGradient
            // draws with 255, so the selected segment stands out against the dimmed plot.
            return plot.Generate(workoutData.Segments, width, weight, userFtp,
                userWeight, 0x3D);
        }

        public override void Set(WorkoutChartViewModel workout, float weight, int ftp)
        {
            base.Set(workout, weight, ftp);
            // Clearing the last hover index makes the next pointer move refresh the label for the
            // new data, even if the pointer is over the same segment index.
            ResetMouseHover();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            if (mouseHoverSegment != null)
            {
                // The texture in use may have been built for the old size; the cache is emptied so
                // overlays are rebuilt at the new bounding-box sizes.
                mouseHoverSegment.Texture = null;
            }

            hoverGradientCache.Clear();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            routeProfile.Width = plot.Width;
            routeProfile.Left = plot.Left;
            routeProfile.Bottom = plot.Bottom;
        }

        // mouse positions are computed relative to screen resolution, not plot dimensions
        // this method here lets us figure out where in the plot the mouse is at
        private Vector2 mousePosition;

        private void OnMousePositionChange()
        {
            // Falls back to the previous position when there is no pointer, and that case then
            // returns early as "unchanged".
            var newMousePosition = Pointer.current?.position?.ReadValue() ?? mousePosition;
            if (newMousePosition == mousePosition)
            {
                return;
            }

            mousePosition = newMousePosition;
            // Clearing the last index makes hover recompute once the plot is back on screen.
            if (!plot.TryGetPositionOnScreen(out var position, out var screen))
            {
                lastMouseSegmentIndex = -1;
                return; // plot not on screen
            }

            // The pointer's y axis runs upward from the bottom, but layout runs downward from the
            // top, so y is flipped. Both axes are then scaled to the screen's layout size and
            // offset by the plot's position. For example, x 960 on a 1920-pixel display with a
            // layout width of 1920 and the plot at x 100 gives 860.
            var normalizedWidth = mousePosition.x / Screen.width;
            var normalizedHeight = 1 - mousePosition.y / Screen.height;

            var screenXDelta = normalizedWidth * screen.Width - position.x;
            var screenYDelta = normalizedHeight * screen.Height - position.y;

            // Any y inside the plot's height snaps to the bottom row, which lies inside every
            // segment box because boxes extend down to the bottom. This way, pointing anywhere in
            // the column above a short bar selects that bar, while a y outside the plot still
            // misses.
            if (screenYDelta >= 0 && screenYDelta <= plot.Height)
            {
                screenYDelta = plot.Height - 1;
            }

            currentMouseSegmentIndex = plot.GetSegmentIndexAtPoint(screenXDelta, screenYDelta);

            if (currentMouseSegmentIndex == lastMouseSegmentIndex)
            {
                return;
            }

            lastMouseSegmentIndex = currentMouseSegmentIndex;

            UpdateSegmentLabel(currentMouseSegmentIndex);

            // Pointing at a segment cancels keyboard navigation. ToggleSegmentNavigation then
            // hides the navigation highlight, and it leaves the hover indices alone because
            // navigation is becoming inactive.
            if (currentMouseSegmentIndex != -1)
            {
                currentNavigationSegmentIndex = -1;
                ToggleSegmentNavigation();
                mouseHoverSegment.Active = segmentLabel.Active = true;
            }
            else
            {
                mouseHoverSegment.Active = false;

                // The label stays visible if navigation is still showing a segment.
                if (currentNavigationSegmentIndex == -1)
                {
                    segmentLabel.Active = false;
                }
            }
        }

        private void ResetMouseHover()
        {
            lastMouseSegmentIndex = -1;
            mouseHoverSegment.Active = false;
        }

        private void NavigateLeft()
        {
            if (!CheckNavigationAvailability())
            {
                return;
            }

            // Left from "none" wraps to the last segment, and left from segment 0 goes back to -1.
            // With 5 segments the order is -1, 4, 3, 2, 1, 0, -1.
            if (currentNavigationSegmentIndex == -1)
            {
                currentNavigationSegmentIndex = workoutData.Segments.Count - 1;
            }
            else
            {
                currentNavigationSegmentIndex--;
            }

            UpdateHorizontalNavigation();
        }

        private void NavigateRight()
        {
            if (!CheckNavigationAvailability())
            {
                return;
            }

            // Right mirrors left: from the last segment it returns to -1, and from -1 the
            // increment gives segment 0.
            if (currentNavigationSegmentIndex == workoutData.Segments.Count - 1)
            {
                currentNavigationSegmentIndex = -1;
            }
            else
            {
                currentNavigationSegmentIndex++;
            }

            UpdateHorizontalNavigation();
        }

        /// <summary>
        /// Navigation starts only while the FTP node is selected, or continues while a segment is
        /// already chosen, and only when the parent screen is on top. The highlight view is created
        /// lazily as a child of the plot the first time it is needed.
        /// </summary>
        private bool CheckNavigationAvailability()
        {
            if (navigation == null ||
                ftpNode == null ||
                !ParentScreenOnTop ||
                (navigation.Selected != ftpNode && currentNavigationSegmentIndex == -1))
            {
                return false;
            }

            if (!segmentNavigationView)
            {
                segmentNavigationView = Create<NavigationHighlightView>(plot.transform, "segmentNavigationView");
            }

            return true;
        }

        private void UpdateHorizontalNavigation()
        {
            var segmentIndexValid = currentNavigationSegmentIndex > -1;

            // Selection and highlight change only when the index actually changed. Leaving to -1
            // hands selection back to the FTP node; otherwise the plot holds it so that
            // directional input keeps arriving here.
            if (currentNavigationSegmentIndex != lastNavigationSegmentIndex)
            {
                ToggleSegmentNavigation();
                EventSystem.current.SetSelectedGameObject(currentNavigationSegmentIndex == -1
                    ? ftpNode.Rect.gameObject
                    : plot.gameObject);
            }

            if (segmentIndexValid)
            {
                segmentNavigationView.AlignWithRect(plot.GetSegmentBoundingBox(currentNavigationSegmentIndex));
            }

            // With index -1 this call makes no change to the label, because UpdateSegmentLabel
            // ignores out-of-range indices.
            UpdateSegmentLabel(currentNavigationSegmentIndex);
        }

        private void NavigateUp()
        {
            // Up and down act only while a segment is chosen. They leave segment navigation and
            // then move selection to the selectable above or below the FTP node, if it has
            // directed navigation.
            if (!CheckNavigationAvailability() || currentNavigationSegmentIndex <= -1)
            {
                return;
            }

            currentNavigationSegmentIndex = -1;
            ToggleSegmentNavigation();

            var directedNavigation = ftpNode.DirectedNavigation;

            if (!directedNavigation)
            {
                return;
            }

            EventSystem.current.SetSelectedGameObject(directedNavigation.FindSelectableUp()?.gameObject);
        }

        private void NavigateDown()
        {
            if (!CheckNavigationAvailability() || currentNavigationSegmentIndex <= -1)
            {
                return;
            }

            currentNavigationSegmentIndex = -1;
            ToggleSegmentNavigation();

            var directedNavigation = ftpNode.DirectedNavigation;

            if (!directedNavigation)
            {
                return;
            }

            EventSystem.current.SetSelectedGameObject(directedNavigation.FindSelectableDown()?.gameObject);
        }

        private void ToggleSegmentNavigation()
        {
            if (segmentNavigationView == null)
            {
                return;
            }

            var newActive = currentNavigationSegmentIndex != -1;
            // Recording the index here is what lets UpdateHorizontalNavigation detect the next
            // change.
            lastNavigationSegmentIndex = currentNavigationSegmentIndex;

            segmentNavigationView.Active = newActive;
            // General navigation is switched off while a segment is highlighted, and switched back
            // on when navigation returns to -1.
            navigation.Active = !newActive;

            // The overlay and label follow navigation only when the pointer is not over a segment;
            // otherwise hover keeps control of them.
            if (currentMouseSegmentIndex == -1)
            {
                mouseHoverSegment.Active = segmentLabel.Active = newActive;
            }

            if (!newActive)
            {
                return;
            }

            // Entering navigation clears both hover indices, so a later pointer move over the same
            // segment counts as a change and takes control back.
            lastMouseSegmentIndex =
                currentMouseSegmentIndex = -1;
        }

        private void UpdateSegmentLabel(int index)
        {
            // Out-of-range indices, including -1, leave the label and overlay as they were.
            if (index < 0 || index >= workoutData.Segments.Count)
            {
                return;
            }

            var segment = workoutData.Segments[index];
            var zoneInfo = FtpZoneInfo.GetSegmentZone(segment.PrimaryValue, userFtp, userWeight, segment.PrimaryType);

            segmentLabel.Set(workoutData.Segments[index],
                workoutData.DurationType == ArApp.Bff.Model.Response.DurationContractType.Distance, userFtp,
                userWeight);

            var boundingBox = plot.GetSegmentBoundingBox(index);
            // The label is centred over the segment's box in chart coordinates and then clamped to
            // the chart insets. The right clamp runs last, so a label wider than the available
            // space ends up aligned to the right inset.
            segmentLabel.CenterX = plot.Position.x + (boundingBox.xMin + boundingBox.xMax) / 2;

            if (segmentLabel.Left < Sydenor.UI.Common.Consts.Measures.Workout.Chart.Insets.left)
            {
                segmentLabel.Left = Sydenor.UI.Common.Consts.Measures.Workout.Chart.Insets.left;
            }

            if (segmentLabel.Right > Width - Sydenor.UI.Common.Consts.Measures.Workout.Chart.Insets.right)
            {
                segmentLabel.Right = Width - Sydenor.UI.Common.Consts.Measures.Workout.Chart.Insets.right;
            }

            mouseHoverSegment.Texture = GetOrCreateHoverGradient(segment, boundingBox);
            // The overlay sits at the box's top-left corner, and SetNativeSize sizes it to the
            // texture, which is the box size truncated to whole pixels.
            mouseHoverSegment.Position = new Vector2(boundingBox.xMin, boundingBox.yMin) + plot.Position;
            mouseHoverSegment.RawImage.SetNativeSize();
        }

        /// <summary>
        /// Builds the overlay once per segment at the size of its bounding box. A ramp gets its
        /// gradient across the full height; any other segment is filled with its zone colour. Alpha
        /// is 255 and filtering is point, so the overlay's pixels stay sharp; the texture is reused
        /// until the cache is cleared.
        /// </summary>
        private Texture2D GetOrCreateHoverGradient(WorkoutSegment segment, Rect boundingBox)
        {
            if (!hoverGradientCache.ContainsKey(segment))
            {
                var width = (int)boundingBox.width;
                var height = (int)boundingBox.height;

                var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                WorkoutPlotUtils.ClearTexture(texture);

                if (segment.IntervalType == IntervalType.Ramp)
                {
                    WorkoutPlotUtils.DrawRampSegmentGradient(
                        texture, segment,
                        userFtp, userWeight,
                        0, width,
                        height, 255);
                }
                else
                {
                    var zoneInfo = FtpZoneInfo.GetSegmentZone(segment.PrimaryValue, userFtp, userWeight,
                        segment.PrimaryType);

                    WorkoutPlotUtils.DrawConstantSegment(texture, zoneInfo.Color, 0, width, height, 255, 0);
                }

                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Point;
                texture.Apply();

                hoverGradientCache.Add(segment, texture);
            }

            return hoverGradientCache[segment];
        }
    }
}
