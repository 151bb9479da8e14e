/*
 * Shows one text instruction at a time over the ride, each triggered by training time or by route
 * distance. Init picks the source list and registers SparseUpdate to run every 500 ms, but only
 * when that list is non-empty. SetTraining supplies the training that the triggers read. On each
 * tick SparseUpdate hides an expired instruction, collects the instructions that are now due,
 * removes them from the list so each fires once, and shows the first of them. The customization
 * manager holds the visibility setting per ride screen variant. That setting gates the updates and
 * is also what the customization screen toggles.
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Instructions;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.AR;
using PeldaRia.Video;
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.InRideInstructions
{
    public class InRideInstructionWidget : UitkTemplateScript,
        ITrainingScreenWidget, ICustomizableVisibility, ICustomizableMock
    {
        /// <summary>
        /// Visibility is toggled with this style class on the background, not with SetDisplay.
        /// </summary>
        private const string HiddenClassName = "hidden";
        private const int UpdateIntervalMs = 500;

        private readonly VisualElement background;
        private readonly Label instructionLabel;

        private List<Instruction> instructions;
        private ITraining training;
        private bool showing;
        /// <summary>
        /// MaxValue means no hide is pending, because training time never exceeds it.
        /// </summary>
        private double timeToHide = double.MaxValue;
        private RideScreenVariant rideScreenVariant;

        private readonly IFeatureFlagManager featureManager;
        private readonly IRideScreenCustomizationManager customizationManager;

        public InRideInstructionWidget(VisualElement root) : base(root)
        {
            background = root.AssertQ("Background");
            instructionLabel = root.AssertQ<Label>("Label");

            customizationManager = IoC.Get<IRideScreenCustomizationManager>();
            featureManager = IoC.Get<IFeatureFlagManager>();

            // The background starts hidden until an instruction is set.
            background.AddToClassList(HiddenClassName);
        }

        public void Init(TrainingScreenSettings settings, RideScreenVariant variant)
        {
            rideScreenVariant = variant;
            var trialInstructions = settings?.TrialChallengeTask?.Instructions;
            var workoutInstructions = settings?.Workout?.Instructions;
            // Built before the choice below, even when trial or workout instructions win.
            var trainingMessages = CreateInRideMessages(settings);

            // Priority order: trial challenge instructions in any variant, then workout
            // instructions for the Workout variant, then AR messages for the Training variant.
            if (!trialInstructions.IsNullOrEmpty())
                instructions = trialInstructions.Select(i => i.TimeInstruction).Cast<Instruction>().ToList();
            else if (variant == RideScreenVariant.Workout && !workoutInstructions.IsNullOrEmpty())
                instructions = workoutInstructions.Select(TimeInstruction.Create).Cast<Instruction>().ToList();
            else if (variant == RideScreenVariant.Training && !trainingMessages.IsNullOrEmpty())
                instructions = trainingMessages.Cast<Instruction>().ToList();
            else
                return;

            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(UpdateIntervalMs));
        }

        public void SetTraining(ITraining newTraining)
        {
            training = newTraining;
        }

        private void SetInstruction(string instructionText)
        {
            // Null or empty text hides the background and clears showing. The label keeps its old
            // text.
            if (string.IsNullOrEmpty(instructionText))
            {
                background.AddToClassList(HiddenClassName);
                showing = false;
                return;
            }

            instructionLabel.text = instructionText;

            background.RemoveFromClassList(HiddenClassName);
            showing = true;
        }

        private void SparseUpdate()
        {
            // Needs both a list chosen by Init and a training from SetTraining.
            if (instructions == null || training == null)
                return;
            // While hidden by customization nothing is consumed. An instruction whose narrow due
            // window passes during that time is simply never matched again.
            if (!customizationManager.GetInRideInstructionsWidget(rideScreenVariant).WidgetVisibility)
                return;

            // Expiry is judged on training.Time, while due checks use the rider's workout or
            // training time.
            if (training.Time > timeToHide)
            {
                SetInstruction(null);
                timeToHide = double.MaxValue;
                return;
            }

            var toShow = instructions.Where(ShouldBeShown).ToList();
            if (toShow.Count == 0)
                return;

            // New instructions are due while one is showing, so the current one is hidden on this
            // tick and nothing is consumed. The due ones show on a later tick if still in their
            // window. For example, an instruction due at 60 s could be hidden at 59.2 s and shown
            // at 59.7 s.
            if (showing)
            {
                SetInstruction(null);
                timeToHide = double.MaxValue;
                return;
            }

            // Every due instruction is removed, but only the first one's text is shown. Two
            // instructions due on the same tick therefore show just one.
            instructions.RemoveAll(x => toShow.Contains(x));
            var currentInstruction = toShow[0];
            // Example: time 120 s and an 8 s duration give 128. The first tick after 128 s hides
            // the text.
            timeToHide = training.Time + currentInstruction.DisplayDuration.TotalSeconds;
            SetInstruction(currentInstruction.Text);
        }

        /// <summary>
        /// Instruction types other than Time and Distance are never due.
        /// </summary>
        private bool ShouldBeShown(Instruction instruction) => instruction.Type switch
        {
            InRideInstructionType.Time => ShouldShowTimeInstruction(instruction),
            InRideInstructionType.Distance => ShouldShowDistanceInstruction(instruction),
            _ => false
        };

        private bool ShouldShowTimeInstruction(Instruction instruction)
        {
            // Workouts use workout time and routes use training time. Any other training kind
            // gives NaN, so it is never due.
            var trainingTime = training switch
            {
                WorkoutTraining workoutTraining => workoutTraining.MainRider.WorkoutTime,
                RouteTraining routeTraining => routeTraining.MainRider.TrainingTime,
                _ => double.NaN
            };

            if (double.IsNaN(trainingTime))
                return false;

            var trainingTimeDifference = trainingTime - ((instruction as TimeInstruction)?.ShowAtTrainingTime.TotalSeconds);
            // An instruction is due within ±1 s of its time. With a 500 ms update, each falls
            // inside that window on at least one tick. A Time-type instruction that is not a
            // TimeInstruction gives a difference of 0, so it is always due.
            return Math.Abs(trainingTimeDifference ?? 0) < 1;
        }

        private bool ShouldShowDistanceInstruction(Instruction instruction)
        {
            // Only route trainings have a route distance. For anything else, distance instructions
            // are never due.
            double distance = ((training as RouteTraining)?.MainRider.RouteDistance) ?? double.NaN;
            if (double.IsNaN(distance))
                return false;

            var trainingDifference = distance - ((instruction as DistanceInstruction)?.ShowAtRouteDistance);
            // Due within 10 units of route distance. A Distance-type instruction that is not a
            // DistanceInstruction gives 0, so it is always due.
            return Math.Abs(trainingDifference ?? 0) < 10;
        }

        private List<DistanceInstruction> CreateInRideMessages(TrainingScreenSettings settings)
        {
            var settingsInRideMessages = settings?.ArData?.InRideMessages;
            if (settingsInRideMessages.IsNullOrEmpty())
                return null;

            // Route video points are converted to float distance/video-time pairs for the
            // frame-to-distance mapping.
            var videoPoints = settings?.Route?.VideoPoints?.Select(x => new VideoPoint { Distance = (float)x.Distance, Time = (float)x.VideoTime });
            if (videoPoints.IsNullOrEmpty())
                return null;

            var videoPointsSync = new VideoPointsSync(videoPoints, 29.97f);

            var result = new List<DistanceInstruction>();
            foreach (var im in settingsInRideMessages)
            {
                // Each AR message gives its trigger as a video frame. That frame is mapped to a
                // route distance through the route's video points.
                var distance = videoPointsSync.GetDistanceForVideoFrame(im.Frame);
                var duration = TimeSpan.FromSeconds(im.Duration);
                var instruction = new DistanceInstruction(im.Text, distance, duration);
                result.Add(instruction);
            }

            return result;
        }

        string ICustomizableVisibility.WidgetDisabledMessage => I18n.Get("CustomizationScreenWorkoutInstructionsHidden");
        bool ICustomizableVisibility.GetWidgetVisibility() => customizationManager.GetInRideInstructionsWidget(rideScreenVariant).WidgetVisibility;
        /// <summary>
        /// Writes the same per-variant setting that SparseUpdate reads on every tick.
        /// </summary>
        void ICustomizableVisibility.SetWidgetVisibility(bool value) => customizationManager.SetInRideInstructionsWidget(rideScreenVariant, x => x.WidgetVisibility = value);

        /// <summary>
        /// Customization preview: sets the sample text directly, without any instruction list or
        /// update loop.
        /// </summary>
        void ICustomizableMock.MockInit(RideScreenVariant variant)
        {
            rideScreenVariant = variant;
            SetInstruction(I18n.Get("CustomizationScreenSampleInstruction"));
        }
    }
}
