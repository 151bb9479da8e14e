/*
 * Runs a countdown before a training proceeds: after Start, each Update subtracts frame time while
 * the training is prepared or paused, reports the remaining time to the app state provider, and
 * redraws the label when the rounded-up second changes. Each digit change restarts an animation in
 * which the background gains phase classes one by one as its scale transition ends, while the
 * opaque backdrop is switched on in phase 1 and off in phase 4. countDown at float.MinValue means
 * idle; on reaching zero the widget schedules phase 4 and then phase 0 and becomes idle, so Start
 * works again.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Training;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.CountDown
{
    public class CountDownWidget : UitkTemplateScript
    {
        private const string Phase1ClassName = "phase1";
        private const string Phase2ClassName = "phase2";
        private const string Phase3ClassName = "phase3";
        private const string OpaqueBgOnClassName = "on";

        /// <summary>
        /// After zero, the opaque backdrop is turned off at 1.5 s and all phase classes are cleared
        /// at 2 s.
        /// </summary>
        private const int SafeGuardBackgroundDelayMs = 1500;
        private const int SafeGuardTextDelayMs = 2000;

        private readonly VisualElement background;
        private readonly VisualElement opaqueBackground;
        private readonly VisualElement outlineNumber;
        private readonly Label valueLabel;
        private readonly Texture2D[] numbers;
        private readonly ISignalRAppStateProvider signalRAppStateProvider;

        private ITraining training;
        private readonly bool showBackground;
        /// <summary>
        /// Optional per-frame callback; returning false skips the label update for that frame, and
        /// no callback means always update.
        /// </summary>
        private Func<float, bool> onCountDownUpdate;

        /// <summary>
        /// Starts at 100 so the first Set call redraws unless its rounded value is also 100.
        /// </summary>
        private int currentDigit = 100;
        /// <summary>
        /// float.MinValue marks an idle widget; setCountDown keeps the start value for ReStart.
        /// </summary>
        private float countDown = float.MinValue;
        private float setCountDown = float.MinValue;

        public bool IsRunning => Math.Abs(countDown - float.MinValue) > 0.1f;

        public CountDownWidget(VisualElement root, bool mustShowBackground = false)
            : base(root)
        {
            outlineNumber = root.AssertQ("BigNumber");
            background = root.AssertQ("Background");
            opaqueBackground = root.AssertQ("OpaqueBackground");
            valueLabel = root.AssertQ<Label>("SmallNumber");
            showBackground = mustShowBackground;

            // Textures for digits 1 to 3, looked up by digit minus one.
            numbers = new[] { BigNumber(1), BigNumber(2), BigNumber(3) };
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();

            // Scale transitions ending on the background are what move the animation from phase to
            // phase.
            background.RegisterCallback<TransitionEndEvent>(TransitionEnd);
            opaqueBackground.RemoveFromClassList(OpaqueBgOnClassName);
            opaqueBackground.SetVisible(showBackground);
            SetPhase(0);
        }

        /// <summary>
        /// Ignored while running or without a training, so a second call cannot reset an active
        /// countdown; ReStart does that.
        /// </summary>
        public void Start(ITraining newTraining, float newCountDown, Func<float, bool> onCountDownUpdateFunc = null)
        {
            if (IsRunning || newTraining == null)
            {
                return;
            }

            training = newTraining;
            onCountDownUpdate = onCountDownUpdateFunc;
            countDown = newCountDown;
            setCountDown = newCountDown;
        }

        /// <summary>
        /// Clears the phase classes and restores the start value, even when idle.
        /// </summary>
        public void ReStart()
        {
            SetPhase(0);
            countDown = setCountDown;
        }

        protected override void Update()
        {
            base.Update();

            if (training == null)
            {
                return;
            }

            // The countdown only advances while the training is prepared or paused.
            if (!training.IsPrepared && !training.IsPaused)
            {
                return;
            }

            if (countDown <= 0)
            {
                return;
            }

            countDown -= UnityEngine.Time.deltaTime;
            signalRAppStateProvider?.SetCountdown(countDown);

            if (onCountDownUpdate?.Invoke(countDown) ?? true)
            {
                Set(countDown);
            }

            // The idle sentinel is set at once, so IsRunning turns false while the delayed phase
            // changes are still pending; Set above has already shown "GO!".
            if (countDown <= 0)
            {
                countDown = float.MinValue;
                background
                    .schedule
                    .Execute(() => { SetPhase(4); })
                    .ExecuteLater(SafeGuardBackgroundDelayMs);

                background
                    .schedule
                    .Execute(() => { SetPhase(0); })
                    .ExecuteLater(SafeGuardTextDelayMs);
            }
        }

        private void Set(float time)
        {
            // Rounds up to whole seconds, e.g. 2.3 gives 3, 0.4 gives 1, and -0.01 gives 0, which
            // shows "GO!".
            var newDigit = Mathf.CeilToInt(time);
            if (currentDigit == newDigit)
            {
                return;
            }

            // Clearing the classes before phase 1 restarts the animation for every new digit.
            SetPhase(0);
            currentDigit = newDigit;

            if (newDigit <= 0)
            {
                valueLabel.text = "GO!";
                outlineNumber.SetVisible(false);
            }
            else if (newDigit <= 3)
            {
                valueLabel.text = $"{newDigit}";
                outlineNumber.SetVisible(true);
                outlineNumber.style.backgroundImage = numbers[newDigit - 1];
            }
            else
            {
                // Above 3 only the small label is shown, with no big outline image.
                valueLabel.text = $"{newDigit}";
                outlineNumber.SetVisible(false);
            }

            SetPhase(1);
        }

        private Texture2D BigNumber(int number) =>
            Resources.Load<Texture2D>($"Images/Design3/Training/icon-countdown-{number}");

        private void TransitionEnd(TransitionEndEvent evt)
        {
            // Only the background's own scale transition advances the phase; other properties and
            // events from other elements are ignored.
            if (evt.target != background || !evt.stylePropertyNames.Contains("scale"))
            {
                return;
            }

            // Phase 3 ends the cycle at 0; phases 0 and 4 have no follow-up step.
            switch (GetPhase())
            {
                case 1:
                    SetPhase(2);
                    break;
                case 2:
                    SetPhase(3);
                    break;
                case 3:
                    SetPhase(0);
                    break;
            }
        }

        /// <summary>
        /// In phase 0 the whole widget is hidden unless a background was requested. Phases 1–3 add
        /// classes on top of each other, while phase 4 only switches the backdrop off.
        /// </summary>
        private void SetPhase(int phase)
        {
            // No tranisition for phase 0 => hide the transition (from 4 to 0)
            var doShowBackground = showBackground || phase != 0;
            SetDisplay(doShowBackground);

            switch (phase)
            {
                case 0:
                    background.RemoveFromClassList(Phase1ClassName);
                    background.RemoveFromClassList(Phase2ClassName);
                    background.RemoveFromClassList(Phase3ClassName);
                    break;
                case 1:
                    background.AddToClassList(Phase1ClassName);
                    opaqueBackground.AddToClassList(OpaqueBgOnClassName);
                    break;
                case 2:
                    background.AddToClassList(Phase2ClassName);
                    break;
                case 3:
                    background.AddToClassList(Phase3ClassName);
                    break;
                case 4:
                    opaqueBackground.RemoveFromClassList(OpaqueBgOnClassName);
                    break;
            }
        }

        /// <returns>0, когда не идет анимация</returns>
        private int GetPhase()
        {
            // Classes accumulate, so the highest phase is checked first.
            if (background.ClassListContains(Phase3ClassName))
            {
                return 3;
            }

            if (background.ClassListContains(Phase2ClassName))
            {
                return 2;
            }

            if (background.ClassListContains(Phase1ClassName))
            {
                return 1;
            }

            return 0;
        }
    }
}
