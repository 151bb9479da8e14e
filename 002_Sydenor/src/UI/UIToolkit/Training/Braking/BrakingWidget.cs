/*
 * Shows a braking banner driven by a route rider's braking state and the seconds left until the
 * next change of that state. On each Update it reads the rider's BrakingEvent and BrakingEventTime
 * and takes one of three paths (countdown before braking, red braking state, countdown before
 * braking ends), or it only adds the "hidden" class to the background. Hiding has two steps: the
 * class is added first, and the display is turned off in OnTransitionEnd once a transition ends on
 * the background while that class is still set. ShowWidget both sets the display and tells
 * OnDisplayChanged listeners.
 */
using System;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;
using static Sydenor.Backend.Training.Physics.BrakingEstimator;

namespace Sydenor.UI.UIToolkit.Training.Braking
{
    public class BrakingWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        /// <summary>
        /// Countdown window in seconds. A state further ahead than this leaves the widget as it
        /// was, and the stripe width is scaled against this value.
        /// </summary>
        private const int ShowInfoStatesAheadOfSeconds = 3;
        private const string RedStyleSheetClassName = "red";
        private const string HiddenStyleSheetClassName = "hidden";

        private readonly VisualElement background;
        private readonly VisualElement stripe;
        private readonly Label statusLabel;

        private RouteRider rider = null;
        public Action<bool> OnDisplayChanged = null;

        public BrakingWidget(VisualElement root) : base(root)
        {
            background = root.AssertQ("Background");
            stripe = root.AssertQ("Stripe");
            statusLabel = root.AssertQ<Label>("StatusLabel");

            // The widget starts with the hidden class and display off, so nothing shows before the
            // rider has a braking event.
            background.AddToClassList(HiddenStyleSheetClassName);
            ShowWidget(false);
            root.RegisterCallback<TransitionEndEvent>(OnTransitionEnd);
        }

        public void SetRider(RealRider riderToSet)
        {
            // A rider that is not a RouteRider leaves the field null, so Update keeps the widget
            // hidden.
            rider = riderToSet as RouteRider;
        }

        protected override void Update()
        {
            if (rider == null)
            {
                ShowWidget(false);
                return;
            }

            var brakingEvent = rider.BrakingEvent;
            var time = (float)rider.BrakingEventTime;

            switch (brakingEvent)
            {
                case BrakingEvent.None:
                case BrakingEvent.HasStoppedBraking:
                    // This only adds the hidden class; the display is turned off later, in
                    // OnTransitionEnd.
                    background.AddToClassList(HiddenStyleSheetClassName);
                    break;

                case BrakingEvent.WillStartBraking:
                    UpdateWidgetBeforeBraking(time);
                    break;

                case BrakingEvent.Braking:
                    UpdateWidgetOnBraking();
                    break;

                case BrakingEvent.WillStopBraking:
                    UpdateWidgetBeforeBrakingEnds(time);
                    break;
            }
        }

        private void OnTransitionEnd(TransitionEndEvent evt)
        {
            // Ignores transitions whose target is not the background, such as the stripe's. It
            // also ignores transitions that end while the background is being shown again.
            if (evt.target != background || !background.ClassListContains(HiddenStyleSheetClassName))
            {
                return;
            }

            ShowWidget(false);
        }

        private void UpdateWidgetBeforeBraking(float time)
        {
            // Rounding up decides which case applies: time 2.3 gives 3 and is shown, while time
            // 3.2 gives 4 and is skipped.
            var ceilTime = Mathf.CeilToInt(time);

            if (ceilTime > ShowInfoStatesAheadOfSeconds)
            {
                return;
            }

            // At a time of zero or less the label keeps its last text, but the stripe and classes
            // still update.
            if (ceilTime >= 1)
            {
                statusLabel.text = I18n.Get("BrakingWidgetBrakingStartsInLabel", Math.Ceiling(time));
            }

            // The stripe grows as braking nears: time 3 gives 0%, time 1.5 gives 50% and time 0
            // gives 100%.
            stripe.style.width = new StyleLength(new Length((1 - (time / ShowInfoStatesAheadOfSeconds)) * 100, LengthUnit.Percent));
            background.RemoveFromClassList(RedStyleSheetClassName);
            background.RemoveFromClassList(HiddenStyleSheetClassName);
            stripe.RemoveFromClassList(RedStyleSheetClassName);
            stripe.SetDisplay(true);
            ShowWidget(true);
        }

        private void UpdateWidgetOnBraking()
        {
            statusLabel.text = I18n.Get("BrakingWidgetBrakingLabel");
            background.AddToClassList(RedStyleSheetClassName);
            // During braking the label shows the braking text with no countdown, and the stripe is
            // hidden.
            stripe.SetDisplay(false);
            ShowWidget(true);
        }

        private void UpdateWidgetBeforeBrakingEnds(float time)
        {
            var ceilTime = Mathf.CeilToInt(time);

            if (ceilTime > ShowInfoStatesAheadOfSeconds)
            {
                return;
            }

            if (ceilTime >= 1)
            {
                statusLabel.text = I18n.Get("BrakingWidgetBrakingEndsInLabel", Math.Ceiling(time));
            }

            // The stripe shrinks as the end of braking nears: time 3 gives 100%, time 1.5 gives
            // 50% and time 0 gives 0%.
            stripe.style.width = new StyleLength(new Length((time / ShowInfoStatesAheadOfSeconds) * 100, LengthUnit.Percent));
            stripe.AddToClassList(RedStyleSheetClassName);
            background.RemoveFromClassList(RedStyleSheetClassName);
            stripe.SetDisplay(true);
            ShowWidget(true);
        }

        /// <summary>
        /// Every show and hide passes through here, so listeners are invoked on each call, even
        /// when the value repeats.
        /// </summary>
        private void ShowWidget(bool show)
        {
            SetDisplay(show);
            OnDisplayChanged?.Invoke(show);
        }
    }
}
