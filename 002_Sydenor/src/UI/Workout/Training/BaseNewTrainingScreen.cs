/*
 * Builds the in-ride training screen for a given rider type: gradient overlays, main, performance
 * and time value views, a countdown label, a reverse-trial indicator and a menu button, plus the
 * start, paused and complete dialogs. Initialize hands each value view's controller to the screen
 * controller, so the controller can feed them only after that point. The controller drives the
 * screen through the public Show and Hide methods, while the start and paused dialogs call back
 * into it to start training, restart the countdown or close. A relayout is requested whenever the
 * main or performance view reports an added value.
 */
using System.Collections;
using Sydenor.Backend.Translation;
using Sydenor.UI.Career;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Trial;
using Sydenor.UI.Workout.Career;
using Sydenor.UI.Workout.Training.Dialogs;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public abstract class BaseNewTrainingScreen<TMainRider> : BaseTrainingScreen, IHighResScreen
        where TMainRider : Sydenor.Backend.Training.Riders.BaseRouteRider
    {
        /// <summary>
        /// Shadows the base property with a typed view; the cast yields null if the base controller
        /// is of another type.
        /// </summary>
        private new BaseNewTrainingScreenController<TMainRider> Controller => controller as BaseNewTrainingScreenController<TMainRider>;
        
        private const string MenuButtonIconPath = "Images/Icons/icon-cog";
        /// <summary>
        /// Scale offset the go text shrinks to, relative to 1, over
        /// StartCountdownTextEffectDuration seconds.
        /// </summary>
        private const float StartCountdownTextEffectSizeChange = -0.1f;
        private const float StartCountdownTextEffectDuration = 1;
        /// <summary>
        /// Extra scale a digit has just after it appears; it falls to zero as that second runs out.
        /// </summary>
        private const float CountdownTextEffectSizeChange = 0.5f;

        public ReverseTrialIndicatorView ReverseTrialIndicatorView { get; private set; }

        private StartTrainingDialog startTrainingDialog;
        private TrainingPausedDialog trainingPausedDialog;
                
        protected MainTrainingValuesView mainValuesView;
        protected PerformanceValuesView performanceValuesView;
        protected TimeValuesView timeValuesView;
        
        private UIRawImage topGradient;
        private UIRawImage bottomGradient;

        private UILabel countdownLabel;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            topGradient = UIRect.Create<UIRawImage>(transform);
            topGradient.name = "topGradient";
            topGradient.Texture = CreateTopGradient();
            // Moving the gradients to first sibling draws them before every other child, keeping
            // them behind the value views; the bottom one is moved last and so ends up drawn
            // first.
            topGradient.SetAsFirstSibling();

            bottomGradient = UIRect.Create<UIRawImage>(transform);
            bottomGradient.name = "bottomGradient";
            bottomGradient.Texture = CreateBottomGradient();
            bottomGradient.SetAsFirstSibling();

            mainValuesView = UIRect.Create<MainTrainingValuesView>(transform);
            // Both value views can grow when a value is added, so they request a relayout instead
            // of keeping a stale size.
            mainValuesView.ValueViewAddedAction = () => NeedsLayoutChildren = true;
            Controller.MainValuesViewController = mainValuesView.Controller;
            
            performanceValuesView = UIRect.Create<PerformanceValuesView>(transform);
            performanceValuesView.ValueAdded += () => NeedsLayoutChildren = true;
            Controller.PerformanceValuesViewController = performanceValuesView.Controller;

            timeValuesView = UIRect.Create<TimeValuesView>(transform);
            Controller.TimeValuesViewController = timeValuesView.Controller;
            
            countdownLabel = UIRect.Create<UILabel>(transform, "countdownLabel"); 
            countdownLabel.Font = Fonts.Workouts.Roboto700;
            countdownLabel.FontSize = 300;
            countdownLabel.FontStyle = FontStyles.Bold;
            countdownLabel.Color = Color.white;
            countdownLabel.Active = false;
            
            ReverseTrialIndicatorView = UIRect.Create<ReverseTrialIndicatorView>(transform, "ReverseTrialIndicatorView");
        }

        public void ShowStartTrainingDialog()
        {
            startTrainingDialog = UIRect.Create<StartTrainingDialog>();
            startTrainingDialog.StartAction = () => Controller.StartTraining();
            
            ShowDialog(startTrainingDialog);
            // Reports the Prepared state once the dialog is up; the dialog's start button then
            // calls StartTraining.
            Controller.SetSignalRTrainingState(Sydenor.Backend.Training.TrainingState.Prepared);
        }

        public void HideStartTrainingDialog()
        {
            if (startTrainingDialog == null)
            {
                return;
            }

            HideDialog(startTrainingDialog);
        }

        public void ShowCountdown(float timeToStart)
        {
            countdownLabel.Active = true;
            // Shows the whole seconds left plus one: 2.3 s shows 3, 0.4 s shows 1.
            countdownLabel.Text = $"{((int)timeToStart + 1)}";
            
            // Uses the fraction of the current second, so each digit starts near scale 1.5 and
            // shrinks to 1; at 2.3 s the ratio is 0.3 × 0.5 = 0.15, scale 1.15.
            float ratio = (timeToStart - (int)timeToStart) * CountdownTextEffectSizeChange;
            LayoutCountdown(ratio);

            // At zero or below, the digit gives way to the go text animated by ShowStartText.
            if (timeToStart <= 0)
            {
                StartCoroutine(ShowStartText());
            }
        }

        public void HideCountdown()
        {
            countdownLabel.Active = false;
        }

        public void ShowTrainingCompleteDialog()
        {
            Design3Dialog dialog = UIRect.Create<Design3Dialog>();
            
            dialog.SetTitle(I18n.Workout.Get("workoutComplete").ToUpper());
            dialog.SetMessage(I18n.Workout.Get("workoutCompleteDescription"));
            
            dialog.ShowDialog();
        }

        public void ShowTrainingPausedDialog()
        {
            // Only one paused dialog at a time; pause calls while it is open are ignored.
            if (trainingPausedDialog != null)
            {
                return;
            }
            
            trainingPausedDialog = UIRect.Create<TrainingPausedDialog>();
            trainingPausedDialog.ExitAction = controller.Close;
            // Resume restarts the countdown rather than training directly, then clears the field
            // so a later pause can open a new dialog.
            trainingPausedDialog.ResumeAction = () =>
            {
                Controller.StartCountdown();
                HideTrainingPausedDialog();
            };
            trainingPausedDialog.ShowDialog();
        }

        public void HideTrainingPausedDialog()
        {
            trainingPausedDialog.HideDialog();
            trainingPausedDialog = null;
        }

        public override void UpdateReverseTrialIndicator(int elapsed, int max, UnitSystem unitSystem) =>
            ReverseTrialIndicatorView.SetElapsedKm(elapsed, max, unitSystem);

        public void ToggleReverseTrialIndicator(bool show) =>
            ReverseTrialIndicatorView.Active = show;

        protected override BaseTrainingExperienceView CreateExperienceView()
            => UIRect.Create<WorkoutTrainingExperienceView>(transform);

        protected override LevelUpRenderedTextureModelAnimatorView CreateLevelUpView()
            => UIRect.Create<LevelUpRenderedTextureModelAnimatorView>(transform);

        protected override UIButton CreateMenuButton()
        {
            var button = ButtonFactory.Workouts.Create(
                transform,
                string.Empty,
                Resources.Load<Sprite>(MenuButtonIconPath),
                ButtonSize.Plain,
                ButtonFactory.Workouts.ButtonStyle.Square,
                IconPosition.Left);
            button.name = "menuButton";
            button.Image.Color = Colors.Workouts.Black;
            button.Image.Size = button.Image.NativeSize / 2;
            button.BackgroundColor = Colors.Workouts.White;
            button.Size = new Vector2(48, 48);

            return button;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            menuButton.Layout(1, 0, 1, 0, 0, 24, 24, 0);
            
            topGradient.Size = new Vector2(Width, 240);
            topGradient.Position = new Vector2(0, 0);

            bottomGradient.Size = new Vector2(Width, 320);
            bottomGradient.Left = 0;
            // Setting Bottom to the screen height pins the bottom gradient to the lower edge.
            bottomGradient.Bottom = Height;
            
            // Each view is trimmed to its content before it is placed, since placement depends on
            // its size.
            mainValuesView.TrimSize();
            mainValuesView.CenterX = Width / 2;
            mainValuesView.Bottom = Height - 40;

            performanceValuesView.Layout(0, 1, 0, 1, 24, 0, 0, 24);

            timeValuesView.TrimSize();
            timeValuesView.Layout(1, 1, 1, 1, 0, 0, 24, 24);
            
            // The label covers the whole screen before LayoutCountdown scales it.
            countdownLabel.Size = Size;
            
            experienceView.Position = new Vector2(12, 12);

            ReverseTrialIndicatorView.SetPrefferedSize();
            ReverseTrialIndicatorView.Left = 24;
            // Placed 10 px under the experience view, so the experience view must be positioned
            // first.
            ReverseTrialIndicatorView.Top = experienceView.Bottom + 10;
            
            LayoutNotificationView();
        }
        
        private IEnumerator ShowStartText()
        {
            countdownLabel.Text = I18n.Training.Get("trainingCountdownGoLabel");

            // Animates the scale offset from 0 to −0.1 over 1 s, shrinking the go text from full
            // size to 0.9 before it is hidden.
            var floatAnim = new FloatAnimation(0,  StartCountdownTextEffectSizeChange, StartCountdownTextEffectDuration);
            while (!floatAnim.IsFinished)
            {
                // The screen can be torn down while the coroutine runs; stopping here avoids
                // touching a destroyed label.
                if (countdownLabel.IsDestroyed())
                {
                    yield break;
                }

                LayoutCountdown((float)floatAnim.GetValue());
                yield return null;
            }
            
            if (countdownLabel.IsDestroyed())
            {
                yield break;
            }
            
            countdownLabel.Active = false;
        }

        private void LayoutCountdown(float ratio)
        {
            countdownLabel.SetScale(1 + ratio);
            countdownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        private static Texture2D CreateTopGradient() => CreateGradient(256, Colors.Workouts.Black0, Colors.Workouts.Black48);

        private static Texture2D CreateBottomGradient() => CreateGradient(512, Colors.Workouts.Black72, Colors.Workouts.Black0);

        /// <summary>
        /// Builds a texture 1 px wide and size px tall holding an eased vertical ramp between the
        /// two colours.
        /// </summary>
        private static Texture2D CreateGradient(int size, Color color1, Color color2)
        {
            Color[] gradientColors = Graphics2DUtils.GetEasedLinearGradient(size, color1, color2, EasingFunction.Ease.EaseInOutSine);
            var texture = new Texture2D(1, size, TextureFormat.RGBA32, false);
            // Clamp keeps sampling at either end from blending with the opposite end when the
            // texture is stretched over the screen.
            texture.wrapMode = TextureWrapMode.Clamp;
            // SetPixels fills rows from the bottom up, so the first array entry lands on the
            // texture's bottom row.
            texture.SetPixels(gradientColors);
            // No mipmaps are built, and the pixel data is made unreadable from script after
            // upload.
            texture.Apply(false, true);
            return texture;
        }
    }
}
