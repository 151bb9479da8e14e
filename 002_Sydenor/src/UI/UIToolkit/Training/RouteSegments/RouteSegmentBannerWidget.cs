/*
 * Drives a banner from route segment controller events. Approaching a segment shows its name, and
 * the approximate time to reach it then fills the value. Starting or aborting the segment hides
 * the banner, and finishing it shows the result for a while. Show and Hide both clear the hide
 * deadline, and each raises WidgetVisibilityChanged only when the display really changes, so
 * repeated events give no repeated notifications. A check that runs four times a second hides a
 * finished result once its deadline passes, so the result can stay up to about 250 ms past
 * DisplaySeconds.
 */
using System;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Training.Route.RouteSegments;
using Sydenor.UI.Training.RouteSegments;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training
{
    /// <summary>
    /// Banner for a live segment: it announces the segment the rider approaches (with the time to reach it) and, once it is
    /// ridden, shows the time against the rider's best for DisplaySeconds. WidgetVisibilityChanged
    /// reports each change.
    /// </summary>
    public class RouteSegmentBannerWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private const float DisplaySeconds = 6f;

        private readonly Label titleLabel;
        private readonly Label valueLabel;
        /// <summary>
        /// Time.time at which SparseUpdate hides the banner. float.MaxValue means there is no
        /// deadline, and Show and Hide both leave it that way, so only a finished result ever
        /// expires on its own.
        /// </summary>
        private float hideAt = float.MaxValue;

        public Action<bool> WidgetVisibilityChanged { get; set; }

        public RouteSegmentBannerWidget(VisualElement root) : base(root)
        {
            titleLabel = root.Q<Label>("Title");
            valueLabel = root.Q<Label>("Value");
            // Starts hidden, so the first Show counts as a change and reports true.
            SetDisplay(false);
        }

        public void Init(RouteSegmentsController routeSegmentsController)
        {
            // Without a controller no events are wired and no update check is registered, so the
            // banner stays hidden for good.
            if (routeSegmentsController == null)
            {
                return;
            }
            // The value is cleared on approach; it stays empty until a duration event writes it.
            routeSegmentsController.OnApproachingSegment += segment => Show(segment.Name, "");
            routeSegmentsController.ApproachingSegmentApproxDuration += seconds =>
            {
                // The seconds are widened to double to use the Format extension.
                if (valueLabel != null) valueLabel.text = ((double)seconds).Format();
            };
            routeSegmentsController.OnSegmentStarted += _ => Hide();
            routeSegmentsController.OnSegmentAbort += Hide;
            routeSegmentsController.OnSegmentFinished += OnFinished;
            // Polled every 250 ms, so a result hides between 6.0 and about 6.25 s after it is
            // shown.
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(250));
        }

        private void OnFinished(RouteSegment segment, RouteSegmentResult result)
        {
            // A missing or invalid result hides the banner instead of showing a time.
            if (result == null || !result.IsValid)
            {
                Hide();
                return;
            }
            // A NaN TimePr means there is no best to compare with, so only the time is shown.
            // Otherwise the best is appended in parentheses after the time.
            var best = double.IsNaN(result.TimePr) ? "" : $" ({result.TimePr.Format()})";
            Show(segment.Name, result.Time.Format() + best);
            // Must come after Show, which resets hideAt to float.MaxValue. In the other order the
            // result would never expire.
            hideAt = UnityEngine.Time.time + DisplaySeconds;
        }

        private void Show(string title, string value)
        {
            if (titleLabel != null) titleLabel.text = title;
            if (valueLabel != null) valueLabel.text = value;
            // Any new content cancels a pending hide, so an approach announcement is not cut short
            // by the deadline of an earlier result.
            hideAt = float.MaxValue;
            if (!GetDisplay())
            {
                SetDisplay(true);
                WidgetVisibilityChanged?.Invoke(true);
            }
        }

        private void Hide()
        {
            hideAt = float.MaxValue;
            if (GetDisplay())
            {
                SetDisplay(false);
                WidgetVisibilityChanged?.Invoke(false);
            }
        }

        private void SparseUpdate()
        {
            // Still true on later checks after the hide, but Hide only reports the first change.
            if (UnityEngine.Time.time >= hideAt)
            {
                Hide();
            }
        }
    }
}
