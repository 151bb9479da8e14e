/*
 * Loading screen for a training. It shows a background image with a description, animates a
 * progress bar toward the target set by SetProgress, and repeats a shine effect on the bar.
 * LoadViews must run before the other members, because it resolves the elements they use. The
 * close button and the Escape key both only raise CloseButtonClicked and leave closing to the
 * subscriber. FadeAndClose instead adds a fade class and closes the screen once the fade target's
 * transition ends.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Loading
{
    public class TrainingLoadingScreen : UitkScreen, IScreen, IScaling<DashboardScaling>
    {
        private const long ShineAnimationRepeatMs = 1500;

        private Button closeButton;
        
        private Label description;
        
        private VisualElement progressBar;

        private VisualElement progressBarFill;

        private VisualElement progressBarShine;

        /// <summary>
        /// Progress units per second. SetProgress can raise it for the final stretch.
        /// </summary>
        private float progressSpeed = 0.25f;

        private BasicRemoteImage backgroundImage;
        
        private VisualElement fadeTarget;

        /// <summary>
        /// Ensures FadeAndClose adds the class and the transition callback only once.
        /// </summary>
        private bool fading;

        /// <summary>
        /// The value currently drawn, in the range 0 to 1. Update moves it toward targetProgress,
        /// which SetProgress clamps to the same range.
        /// </summary>
        private float currentProgress;

        private float targetProgress;

        int? IScreen.SortingOverride => ScreenOrder.TrainingLoading;

        public override string AnalyticName => "training-loading";

        [CanBeNull]
        public Action CloseButtonClicked { get; set; }

        protected override bool ApplySafeRightOffset => true;

        public void FadeAndClose()
        {
            if (fading)
            {
                return;
            }
            fadeTarget.AddToClassList("fade");
            fadeTarget.RegisterCallback<TransitionEndEvent>(e =>
            {
                // Only a transition whose target is the fade element itself closes the screen.
                if (e.target == fadeTarget)
                {
                    Close();
                }
            });
            fading = true;
        }
        
        public void SetContentType([CanBeNull] string imageUrl, [CanBeNull] string localizedDescription)
        {
            // If either value is missing, both are replaced with the fallback image and the
            // fallback description, so an image never pairs with an unrelated text.
            if (String.IsNullOrEmpty(imageUrl) || String.IsNullOrEmpty(localizedDescription))
            {
                imageUrl = "https://cdn.example/cms/braking_c27d759067/braking_c27d759067.png";
                localizedDescription = I18n.Get("FallbackLoadingScreenDescription");
            }
            backgroundImage.Url = imageUrl;
            description.text = localizedDescription;
        }

        public void SetProgress(float value)
        {
            targetProgress = Mathf.Clamp01(value);
            // For the final target, speed becomes at least half the remaining distance per second,
            // so the bar finishes within about two seconds. For example, at progress 0.2 the speed
            // becomes max(0.4, 0.25) = 0.4, and the remaining 0.8 takes 2 s.
            if (targetProgress == 1f)
            {
                progressSpeed = Mathf.Max((1f - currentProgress) / 2f, progressSpeed);
            }
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            closeButton = root.AssertQ<Button>("CloseButton");
            description = root.AssertQ<Label>("Description");
            progressBar = root.AssertQ("ProgressBar");
            progressBarFill = progressBar.Q(className: "progress-bar__progress");
            progressBarShine = progressBar.Q(className: "progress-bar__shine");
            backgroundImage = root.AssertQ<BasicRemoteImage>("BackgroundImage");
            fadeTarget = root.AssertQ(null, "fade-target");
            
            SetBarProgress(0);
            closeButton.Clicked(() => CloseButtonClicked?.Invoke());
            // After a first delay of 1500 ms, the "run" class is added every 1500 ms to start the
            // shine transition. The TransitionEndEvent handler below removes it so the next tick
            // can start it again.
            progressBarShine.schedule.Execute(() => { progressBarShine.AddToClassList("run"); }).Every(ShineAnimationRepeatMs).StartingIn(ShineAnimationRepeatMs);
            progressBarShine.RegisterCallback<TransitionEndEvent>(e => progressBarShine.RemoveFromClassList("run"));
        }

        protected override void Update()
        {
            // Progress only moves forward, so a lower target leaves the bar where it is.
            if (targetProgress <= currentProgress)
            {
                return;
            }
            var change = progressSpeed * UnityEngine.Time.deltaTime;
            // The final target is approached at a constant speed. Intermediate targets scale each
            // step by the remaining gap, so the bar slows as it nears them. For example, at speed
            // 0.25, a 0.02 s frame, current 0.2 and target 0.6, the step is 0.005 × 0.4 = 0.002.
            if (targetProgress == 1f)
            {
                SetBarProgress(Mathf.Clamp01(currentProgress + change));
            }
            else
            {
                SetBarProgress(Mathf.Clamp01(currentProgress + change * (targetProgress - currentProgress)));
            }
        }

        private void SetBarProgress(float value)
        {
            currentProgress = value;
            // The fill's width is set as a percentage of the bar, for example 0.35 becomes 35%.
            progressBarFill.style.width = new Length(value * 100, LengthUnit.Percent);
        }

        public override void OnEscape()
        {
            CloseButtonClicked?.Invoke();
        }

        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            // The close button is the default focus target for controller or keyboard navigation.
            navigation.Default = closeButton;
            closeButton.Navigation(navigation);
        }
    }
}
