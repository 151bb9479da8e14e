/*
 * Polls the route segments controller every 200 ms and shows the first active segment's name,
 * elapsed time, remaining distance and progress. The widget is hidden when segments can't be
 * shown, when no segment is active, or while a banner linked through SyncWithBanner is displayed,
 * so the two widgets are never shown together. Every visibility change goes through SetVisible,
 * which keeps the visible flag and raises WidgetVisibilityChanged once per real change.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Route.RouteSegments;
using Sydenor.Backend.Utils;
using Sydenor.UI.Training.RouteSegments;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training
{
    /// <summary>
    /// Shows the live segment the rider is on: its name, time so far, remaining distance and
    /// progress. It is hidden between segments and while the segment banner is up;
    /// WidgetVisibilityChanged reports each change.
    /// </summary>
    public class RouteSegmentWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        /// <summary>
        /// USS class set on the root while the virtual shifting controls are visible, so styles can
        /// react to it.
        /// </summary>
        private const string ShiftingVisibleClassName = "shifting-visible";

        private readonly Label nameLabel;
        private readonly Label timeLabel;
        private readonly Label remainingLabel;
        private readonly ProgressBar progressBar;

        /// <summary>
        /// Read by SparseUpdate; the polling is only registered when this is non-null.
        /// </summary>
        private RouteSegmentsController controller;
        /// <summary>
        /// Optional. While it is null the banner counts as not displayed.
        /// </summary>
        private RouteSegmentBannerWidget banner;
        /// <summary>
        /// Mirrors the display state, so SetVisible can skip repeated values.
        /// </summary>
        private bool visible;

        public Action<bool> WidgetVisibilityChanged { get; set; }

        public bool VirtualShiftingControlsVisible
        {
            set => Root.EnableInClassList(ShiftingVisibleClassName, value);
        }

        public RouteSegmentWidget(VisualElement root) : base(root)
        {
            nameLabel = root.Q<Label>("Name");
            timeLabel = root.Q<Label>("Time");
            remainingLabel = root.Q<Label>("Remaining");
            progressBar = root.Q<ProgressBar>("ProgressBar");
            // Hidden at start, which matches visible being false.
            SetDisplay(false);
        }

        public void Init(RouteSegmentsController routeSegmentsController, RidersUpdateResolver updateResolver,
            IReadOnlyList<FriendData> friends)
        {
            controller = routeSegmentsController;
            if (controller == null)
            {
                // Without a controller nothing polls, and the widget stays hidden.
                return;
            }
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(200));
        }

        public void SyncWithBanner(RouteSegmentBannerWidget bannerWidget) => banner = bannerWidget;

        private void SparseUpdate()
        {
            // When CanShowRouteSegments is false the widget hides even if a segment is active.
            var active = controller.CanShowRouteSegments ? controller.FirstActiveSegment : null;
            // A displayed banner wins over an active segment. The `?? false` treats a missing
            // banner as hidden.
            SetVisible(active != null && !(banner?.GetDisplay() ?? false));
            // Labels are only written while the widget is visible. active is non-null past this
            // point, because visibility requires it.
            if (!visible)
            {
                return;
            }

            if (nameLabel != null) nameLabel.text = active.SegmentName;
            if (timeLabel != null) timeLabel.text = active.SegmentTime.Format();
            // Overshoot is clamped, so a remaining distance of -12 m shows as 0.
            if (remainingLabel != null) remainingLabel.text = Units.FormatDistance(Math.Max(0, active.RemainingDistance), UnitSystem);
            // Maps the 0..1 fraction to the bar's 0..100 range: 0.375 gives 37.5, and 1.2 is
            // clamped to 100.
            if (progressBar != null) progressBar.value = (float)(Math.Clamp(active.SegmentProgress, 0, 1) * 100);
        }

        private void SetVisible(bool value)
        {
            // Returning early on an unchanged value keeps the event to one call per change.
            if (visible == value)
            {
                return;
            }
            visible = value;
            SetDisplay(value);
            WidgetVisibilityChanged?.Invoke(value);
        }
    }
}
