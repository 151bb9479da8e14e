/*
 * Runs an in-game debug overlay. While the DebugBar view is shown, a throttled Update refreshes
 * FPS, graphics quality, memory, career debug values, simulator state, lag count and video player
 * status about every 250 ms. The current top screen comes from TopScreenChanged messages and
 * decides which training controller, career screen or top bar is inspected or refreshed. Input
 * events subscribed in OnEnable and removed in OnDisable toggle the bar and drive a power
 * simulator on a DeviceSetManager that UpdateSimulator resolves from the IoC container and caches.
 * Public actions change career experience, flip the simulator or show sample toasts and ride
 * alerts.
 */
using System;
using System.Linq;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Training;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using Sydenor.UI.UserProfile;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.Workout.Common.TopBar;
using Sydenor.UI.Workout.Training;
using Sydenor.UI.Workout.Training.ControlWorkout;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Performance;
using PeldaRia.Video;
using PeldaRia.Video.SydenorVideoPlayer;
using PeldaRia.Video.SXPlayer;
using UnityEngine;
using UnityEngine.Profiling;

namespace Sydenor.UI.Sys.Debug.DebugBar
{
    public class DebugBarController : ViewController,
        Caliburn.Micro.IHandle<TopScreenChanged>
    {
        /// <summary>
        /// Minimum wall-clock gap between refreshes in Update, so the overlay is rebuilt at most
        /// about four times per second.
        /// </summary>
        private const int UpdateIntervalMs = 250;
        /// <summary>
        /// Power that maps to a normalized value of 1: SetSimulator multiplies its 0..1 value by it
        /// and UpdateSimulator divides by it, so 300 shows as 0.25.
        /// </summary>
        private const float SimulatorMaxPower = 1200;
        /// <summary>
        /// Power deltas used by the small and big step input handlers; IncreaseSimulatorPower
        /// clamps the result to 0..1200.
        /// </summary>
        private const int SimulatorPowerSmallStep = 10;
        private const int SimulatorPowerBigStep = 100;
        
        private FpsCounter fpsCounter;

        private DebugBar view;
        private GraphicQuality.GraphicsQualityController graphicsQualityController;
        /// <summary>
        /// Last non-null screen reported by TopScreenChanged; a message with a null screen leaves
        /// the previous one in place.
        /// </summary>
        private IScreen topScreen;
        /// <summary>
        /// Filled only by UpdateSimulator, which runs from SparseUpdate while the bar is shown;
        /// until then the simulator toggle and step handlers return without doing anything.
        /// </summary>
        private DeviceSetManager deviceSetManager;
        private GameObject videoObject;
                
        /// <summary>
        /// Count seen on the previous refresh, so the lag signal flashes only when the count grows.
        /// </summary>
        private int lastLagsCount;
        /// <summary>
        /// MinValue makes the first Update pass the interval check at once.
        /// </summary>
        private DateTime lastUpdate = DateTime.MinValue;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<DebugBar>();

            // Removed in OnDestroy rather than OnDisable, so the view still receives low-memory
            // warnings while this component is disabled.
            LowMemoryWarning.lowMemory += OnLowMemoryWarning;
        }

        protected override void Start()
        {
            base.Start();

            fpsCounter = FpsCounter.SharedInstance;
            // Searched on parents, inactive ones included; it may be null, and UpdateQualityMode
            // then shows "---".
            graphicsQualityController = gameObject.GetComponentInParent<GraphicQuality.GraphicsQualityController>(true);
        }

        protected void OnEnable()
        {
            // Every subscription here is removed in OnDisable, so enable/disable cycles do not
            // stack duplicate handlers.
            InputController.Instance.ToggleDebugBar += ToggleView;
            
            InputController.Instance.SimulatorToggle += ToggleSimulator;
            InputController.Instance.SimulatorDecreaseSmallStep += DecreaseSimulatorPowerSmallStep;
            InputController.Instance.SimulatorIncreaseSmallStep += IncreaseSimulatorPowerSmallStep;            
            InputController.Instance.SimulatorDecreaseBigStep += DecreaseSimulatorPowerBigStep;
            InputController.Instance.SimulatorIncreaseBigStep += IncreaseSimulatorPowerBigStep;
        }        

        protected void OnDisable()
        {
            InputController.Instance.ToggleDebugBar -= ToggleView;
            
            InputController.Instance.SimulatorToggle -= ToggleSimulator;
            InputController.Instance.SimulatorDecreaseSmallStep -= DecreaseSimulatorPowerSmallStep;
            InputController.Instance.SimulatorIncreaseSmallStep -= IncreaseSimulatorPowerSmallStep;
            InputController.Instance.SimulatorDecreaseBigStep -= DecreaseSimulatorPowerBigStep;
            InputController.Instance.SimulatorIncreaseBigStep -= IncreaseSimulatorPowerBigStep;
        }
        
        void ToggleView()
        {
            view.Shown = !view.Shown;

            // Refreshes immediately instead of waiting for the next 250 ms tick; SparseUpdate
            // returns at once if the bar was just hidden.
            SparseUpdate();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            LowMemoryWarning.lowMemory -= OnLowMemoryWarning;
        }

        void Update()
        {
            // Uses UTC wall-clock time, so the throttle does not depend on frame rate or Unity's
            // time scale.
            if ((DateTime.UtcNow - lastUpdate).TotalMilliseconds < UpdateIntervalMs)
            {
                return;
            }
            lastUpdate = DateTime.UtcNow;

            SparseUpdate();
        }

        private void SparseUpdate()
        {
            // Nothing is queried while hidden, so the profiler calls and GameObject.Find lookups
            // below cost nothing when the bar is off.
            if (!view.Shown)
            {
                return;
            }
            
            UpdateFpsCount();
            UpdateQualityMode();
            UpdateRam();
            UpdateCareerInfo();
            UpdateSimulator();
            UpdateLagStatus();
            UpdateVideoPlayerStatus();

            // Career debug views appear only on the two screen kinds that IncreaseCareerLevel and
            // DecreaseCareerLevel know how to refresh.
            view.ShowCareerDetailScreenDebugViews(topScreen is CareerDetailScreenBase || topScreen is ProfileScreenBase);
        }

        private void UpdateFpsCount()
        {
            view.SetFps((float) fpsCounter?.Fps);
        }

        private void UpdateQualityMode()
        {
            if (graphicsQualityController != null)
            {
                switch (graphicsQualityController.QualityMode)
                {
                    case GraphicQuality.GraphicsQualityController.QualityModeEnum.NewQuality:
                        // Level 5 is shown as automatic and labelled with the level the controller
                        // picked, e.g. "auto Q3"; any other level shows as "Q2" and so on.
                        if (graphicsQualityController.QualityLevel == 5)
                        {
                            view.SetQuality($"auto Q{graphicsQualityController.AutoQualityLevel}");
                        }
                        else
                        {
                            view.SetQuality($"Q{graphicsQualityController.QualityLevel}");
                        }
                        return;
                    case GraphicQuality.GraphicsQualityController.QualityModeEnum.DebugQuality:
                        view.SetQuality("debug");
                        return;
                }
            }

            // Reached when no controller was found or the mode matches neither case.
            view.SetQuality("---");
        }

        private void UpdateRam()
        {
            // Each value stays null if its profiler call throws, so one failing query does not
            // hide the others.
            var allocatedMemory = (long?)null;
            var reservedMemory = (long?)null;
            var graphicsDriverMemory = (long?)null;
                
            try {
                reservedMemory = Profiler.GetTotalReservedMemoryLong();
            }
            catch (Exception) {
            }

            try {
                allocatedMemory = Profiler.GetTotalAllocatedMemoryLong();
            }
            catch (Exception) {
            }
            
            try {
                // Graphics driver memory is queried only in development builds; in other builds it
                // stays null.
                if (UnityEngine.Debug.isDebugBuild)
                {
                    graphicsDriverMemory = Profiler.GetAllocatedMemoryForGraphicsDriver();                
                }
            }
            catch (Exception) {
            }

            view.SetMemory(allocatedMemory, reservedMemory, graphicsDriverMemory);
        }
        
        private void UpdateCareerInfo()
        {
            // An all-zero tuple means no data; only the three training controller types below
            // supply values.
            var careerInfoValues = (0d, 0d, 0d);
            var trainingController = (((topScreen as TrainingScreen)?.BaseController));
            if (trainingController is WorkoutTrainingScreenController controller) {
                careerInfoValues = controller.CareerInfoDebugValues;
            } else if (trainingController is ControlWorkoutTrainingScreenController cwController) {
                careerInfoValues = cwController.CareerInfoDebugValues;
            } else if (trainingController is RouteTrainingScreenController rController) {
                careerInfoValues = rController.CareerInfoDebugValues;
            }
            
            // Example: (1250, 300, 0.456) renders as "1250/300/0.46"; all zeros renders an empty
            // string.
            view.SetCareer(careerInfoValues.Item1 == 0 && careerInfoValues.Item2 == 0 && careerInfoValues.Item3 == 0 ?
                string.Empty :
                $"{careerInfoValues.Item1:0}/{careerInfoValues.Item2:0}/{careerInfoValues.Item3:0.00}"
            );
        }
        
        
        private void UpdateSimulator()
        {
            // Resolved again whenever the cached manager is missing or disposed, so a replaced
            // device set is picked up on the next refresh.
            if (deviceSetManager == null || deviceSetManager.Disposed)
            {
                deviceSetManager = Caliburn.Micro.IoC.Get<DeviceSetManager>();
            }
            
            if (deviceSetManager == null || deviceSetManager.Disposed)
            {
                // First flag false tells the view that no manager is available at all.
                view.SetSimulatorState(false, false, 0, 0);
            }
            else
            {
                if (deviceSetManager.UseSimulators)
                {
                    // Passes raw power and its fraction of SimulatorMaxPower, e.g. 600 gives 0.5.
                    view.SetSimulatorState(true, true, deviceSetManager.SimulatorPower, deviceSetManager.SimulatorPower / SimulatorMaxPower);
                }
                else
                {
                    view.SetSimulatorState(true, false, 0, 0);
                }
            }
        }

        public void IncreaseCareerLevel()
        {
            var careerManager = Caliburn.Micro.IoC.Get<CareerManager>();
            var levels = careerManager.GetCareerLevels().ToList();
            var currentCareerLevelData = careerManager .GetCurrentLevel();
            // Levels are matched by Id; FindIndex yields -1 when none matches.
            var index = levels.FindIndex(l => string.Equals(l.Id, currentCareerLevelData .Id));

            // Moves experience to the midpoint of the next two level thresholds, e.g. 1000 and
            // 1500 give 1250, so from 800 overall it adds 450.
            if (index < (levels.Count - 2))
            {
                var updatedCareerOverallValue =
                    (levels[index + 2].Experience + levels[index + 1].Experience) / 2;
                
                var currentCareerOverall = careerManager.GetCareerInfo().ExperienceOverall;
                careerManager.AddExperience(updatedCareerOverallValue - currentCareerOverall);
            }

            // On the second-to-last level there is no level after the next, so the target is the
            // last threshold plus one, e.g. 5000 from 4200 adds 801.
            if (index == (levels.Count - 2))
            {
                var updatedCareerOverallValue = levels[index + 1].Experience;
                
                var currentCareerOverall = careerManager.GetCareerInfo().ExperienceOverall;
                careerManager.AddExperience((updatedCareerOverallValue - currentCareerOverall) + 1);
            }

            // The visible career or profile screen is refreshed explicitly so the new level
            // appears on it, then the top bar is refreshed as well.
            if (topScreen is CareerDetailScreenBase careerDetailScreen)
            {
                careerDetailScreen.GetController<CareerDetailScreenController>().UpdateCareerTest();
            }
            else if (topScreen is ProfileScreenBase profileScreen)
            {
                profileScreen.GetController<ProfileScreenController>().RetryLoad();
            }
            
            UpdateTopBarCareer();
        }

        public void DecreaseCareerLevel()
        {
            var careerManager = Caliburn.Micro.IoC.Get<CareerManager>();
            var levels = careerManager.GetCareerLevels().ToList();
            var currentCareerLevelData = careerManager .GetCurrentLevel();
            var index = levels.FindIndex(l => string.Equals(l.Id, currentCareerLevelData .Id));

            // Moves experience to the midpoint of the previous and current thresholds, e.g. 500
            // and 1000 give 750, so AddExperience gets a negative delta; on the first level
            // nothing changes.
            if (index > 0)
            {
                var updatedCareerOverallValue =
                    (levels[index - 1].Experience + levels[index].Experience) / 2;
                
                var currentCareerOverall = careerManager.GetCareerInfo().ExperienceOverall;
                careerManager.AddExperience(updatedCareerOverallValue - currentCareerOverall);
            }

            if (topScreen is CareerDetailScreenBase careerDetailScreen)
            {
                careerDetailScreen.GetController<CareerDetailScreenController>().UpdateCareerTest();
            }
            else if (topScreen is ProfileScreenBase profileScreen)
            {
                profileScreen.GetController<ProfileScreenController>().RetryLoad();
            }
            
            UpdateTopBarCareer();
        }
        
        private void UpdateLagStatus()
        {
            var trainingController = ((topScreen as TrainingScreen)?.BaseController);

            if (trainingController != null)
            {
                var count = trainingController.LagsCount;
                // The view is touched only on change; a rise also fires the signal effect, while a
                // drop only updates the number.
                if (count != lastLagsCount)
                {
                    view.SetLags(count);

                    if (count > lastLagsCount)
                    {
                        view.FireLagSignalEffect();
                    }
                }

                // Stored even when equal so the next refresh compares against this value.
                lastLagsCount = count;
            }
            else
            {
                // Clears the lag display outside training screens; lastLagsCount keeps its old
                // value, so a later training screen is compared against the count last seen.
                view.SetLags(null);
            }
        }
        
        public void UpdateVideoPlayerStatus()
        {
            // Looked up by name on every refresh, "Video" first; GameObject.Find only returns
            // active objects.
            videoObject = GameObject.Find("Video") ??
                          GameObject.Find("VideoPlayer");

            if (videoObject == null)
            {
                view.SetNoVideo();
                return;
            }

            // An AvrPlayer, searched among children including inactive ones, takes precedence over
            // any IVideoPlayer.
            var avrPlayer = videoObject.GetComponentInChildren<AvrPlayer>(true);

            if (avrPlayer != null)
            {
                if (avrPlayer.IsFrameRendered)
                {
                    view.SetAvrVideo(true);
                }
                else
                {
                    view.SetAvrVideo(false);
                }

                return;
            }

            // When neither kind of player is found, the view keeps whatever it showed last.
            if (!(videoObject.GetComponentInChildren<IVideoPlayer>(true) is { } videoPlayer))
            {
                return;
            }

            if (videoPlayer is SydenorVideoPlayer rvPlayer)
            {
                if (videoPlayer.Initialized)
                {
                    // For this player type the frame provider's type name is shown rather than the
                    // player's own.
                    view.SetSydenorVideo(true, rvPlayer.FrameProvider.GetType().Name);
                }
                else
                {
                    view.SetSydenorVideo(false, rvPlayer.FrameProvider.GetType().Name);
                }

                return;
            }

            // Any other IVideoPlayer implementation reports its own type name.
            if (videoPlayer.Initialized)
            {
                view.SetSydenorVideo(true, videoPlayer.GetType().Name);
            }
            else
            {
                view.SetSydenorVideo(false, videoPlayer.GetType().Name);
            }
        }

        public void ShowToast()
        {
            // The integer overload excludes the maximum, so values are 0..5; 5 falls through to
            // the long toast.
            var type = UnityEngine.Random.Range(0, 6);

            Toast t;
            switch (type)
            {
                case 0:
                    t = new Toast("This is info toast");
                    break;
                case 1:
                    t = new Toast("This toast is warning you", Common.Styles.ToastStyle.Warning);
                    break;
                case 2:
                    t = new Toast("This toast means error, be aware!", Common.Styles.ToastStyle.Error);
                    break;
                case 3:
                    t = new Toast("Toast of great success!", Common.Styles.ToastStyle.Success);
                    break;
                case 4:
                    t = new Toast("Toast requires update!", Common.Styles.ToastStyle.Update);
                    break;
                default:
                    t = new Toast(
                            "This is an extra long toast, that should definitely NOT fit to a single line! And if " +
                            "that isn't long enough, let's make sure that this sentence is.");
                    break;
            }

            // Values 0..4: 3 removes the close button, 4 adds an action button, and 0..2 keep the
            // default toast.
            var variant = UnityEngine.Random.Range(0, 5);
            if (variant == 3)
            {
                t.CloseButton = false;
            }
            else if (variant == 4)
            {
                t.AddButton(new UIToolkit.Common.Dialogs.SimpleUitkDialog.ButtonDefinition(
                    UIToolkit.Common.Dialogs.SimpleUitkDialog.ButtonStyle.Highlight,
                    "Active action", () => {}, true));
            }

            t.Show();
        }

        public void ShowRideAlert()
        {
            // Ride alerts are shown through a training controller, so any other top screen is
            // ignored.
            if (topScreen is not TrainingScreen trainingScreen) {
                return;
            }

            var careerManager = Caliburn.Micro.IoC.Get<CareerManager>();
            
            // Sample entries; only the two level entries carry a level view model, looked up by
            // index, and it is null when no CareerManager is registered.
            var data = new[] {
                ("NEW LEVEL", "REACHED!", "STARTER 5", "https://cdn.example/career/badges/CareerBadge__5.png", careerManager?.GetLeveViewModelByIndex(4)),
                ("NEW LEVEL", "REACHED!", "LEGENDARY 100", "https://cdn.example/career/badges/CareerBadge__99.png", careerManager?.GetLeveViewModelByIndex(99)),
                ("CHALLENGE", "COMPLETE!", "CLIMB 100 KM", "https://cdn.example/career/achievements/badges/new/elevation-le_tour_elevation_gain_2022-inactive.png", null),
                ("ACHIEVEMENT", "UNLOCKED!", "FIND LOST GLASSES", "https://cdn.example/career/achievements/badges/outdoor003.png", null),
                ("SHORT", "ANNOUNCEMENT", null, "https://cdn.example/career/achievements/badges/outdoor001.png", null),
                ("LONG", "ANNOUNCEMENT", "THIS IS A PRETTY LONG TEXT TO DISPLAY", "https://cdn.example/career/achievements/badges/outdoor002.png", null),
            };

            // One entry is picked uniformly from all six.
            var item = data[UnityEngine.Random.Range(0, data.Length)]; 
            
            var alertData = new RideAlertData
            {
                PrimaryTextLeft = item.Item1,
                PrimaryTextRight = item.Item2,
                SecondaryText = item.Item3,
                Url = item.Item4,
                LevelData = item.Item5,
            };
            
            trainingScreen.BaseController.ShowRideAlert(alertData);
        }
        
        public void ToggleSimulator()
        {
            if (deviceSetManager == null || deviceSetManager.Disposed) {
                return;
            }

            // Switching on through the toggle starts at a quarter of full power: 0.25 × 1200 =
            // 300.
            SetSimulator(!deviceSetManager.UseSimulators, 0.25f);
        }

        /// <summary>
        /// Takes value as a fraction of SimulatorMaxPower and rounds the product; switching off
        /// leaves SimulatorPower unchanged, and the view is refreshed right away.
        /// </summary>
        public void SetSimulator(bool on, float value)
        {
            if (deviceSetManager == null || deviceSetManager.Disposed) {
                return;
            }

            if (!on)
            {
                deviceSetManager.UseSimulators = false;
                
            }
            else
            {
                deviceSetManager.UseSimulators = true;
                deviceSetManager.SimulatorPower = (UnityEngine.Mathf.RoundToInt(value * SimulatorMaxPower));
            }
            
            UpdateSimulator();
        }
        
        private void DecreaseSimulatorPowerSmallStep()
        {
            IncreaseSimulatorPower(-SimulatorPowerSmallStep);
        }

        private void IncreaseSimulatorPowerSmallStep()
        {
            IncreaseSimulatorPower(SimulatorPowerSmallStep);
        }
        
        private void DecreaseSimulatorPowerBigStep()
        {
            IncreaseSimulatorPower(-SimulatorPowerBigStep);
        }

        private void IncreaseSimulatorPowerBigStep()
        {
            IncreaseSimulatorPower(SimulatorPowerBigStep);
        }

        private void IncreaseSimulatorPower(int delta)
        {
            if (deviceSetManager == null || deviceSetManager.Disposed) {
                return;
            }
            
            deviceSetManager.UseSimulators = true;
            // Any step also turns simulators on; the sum is clamped, e.g. 1150 + 100 gives 1200
            // and 5 − 10 gives 0.
            deviceSetManager.SimulatorPower = Mathf.Clamp(deviceSetManager.SimulatorPower + delta, 0, 1200);
            
            UpdateSimulator();
        }

        private void UpdateTopBarCareer()
        {
            if (topScreen != null)
            {
                // Only the first TopBarViewController under the top screen is refreshed.
                var topBar = topScreen.gameObject.GetComponentInChildren<TopBarViewController>();

                if (topBar != null)
                {
                    topBar.UpdateCareerTest();
                }
            }
        }
        
        void Caliburn.Micro.IHandle<TopScreenChanged>.Handle(TopScreenChanged message)
        {
            // Null screens are ignored so topScreen keeps its last value.
            if (message.Screen != null)
            {
                topScreen = message.Screen;
            }
        }

        private void OnLowMemoryWarning()
        {
            view.ShowLowMemoryWarning();
        }
    }
}
