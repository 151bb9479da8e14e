/*
 * Shows a small debug badge with the current career FTP while a training screen is open.
 * CareerFtpView draws a rounded, half-transparent 120x36 box with one centered label, and attaches
 * a CareerFtpViewController to itself on Awake. Each frame the controller looks for the training
 * screen on the screen stack and caches its BaseTrainingScreenController. On every tenth frame it
 * reads CurrnetCareerFTP from that controller's debug values and passes it to SetCareerFtp.
 */
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI;
using Sydenor.UI.Training;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.ScreenSystem;
using PeldaRia.Utils;
using Sydenor.UI.Workout.Training;
using Sydenor.UI.Workout.Training.FreeWorkout;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
    public class CareerFtpView : UIView
    {
        public CareerFtpViewController Controller => controller;

        private CareerFtpViewController controller;
        private UILabel ftpLabel;

        protected override void Awake()
        {
            base.Awake();
            // The controller's Awake fetches this view with GetComponent, so the controller has to
            // live on the same GameObject as the view.
            controller = AddComponent<CareerFtpViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(120, 36);
            BackgroundColor = Colors.Black50;
            SetCornerRadius(12);

            ftpLabel = Create<UILabel>(transform, "ftpLabel");
            ftpLabel.HorizontalAlignment = HorizontalAlignmentOptions.Center;
            ftpLabel.VerticalAlignment = VerticalAlignmentOptions.Geometry;
            ftpLabel.Color = Colors.White;
            ftpLabel.FontSize = 25;
            ftpLabel.FontSizeMin = 15;
            ftpLabel.FontSizeMax = 25;
            // The font is looked up for the starting size of 25. Auto-sizing may then shrink the
            // text down to 15, and the monospaced face keeps every digit the same width.
            ftpLabel.Font = Fonts.GetFont((int)ftpLabel.FontSize, FontTypeFace.Monospaced);
            ftpLabel.EnableAutoSizing = true;
            ftpLabel.EnableWordWrapping = false;
            ftpLabel.OverflowMode = TextOverflowModes.Overflow;
        }

        public void SetCareerFtp(double value)
        {
            // F0 rounds to a whole number with no decimals, e.g. 245.6 shows as "CFTP:246".
            ftpLabel.Text = $"CFTP:{value:F0}";
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // With the 120-wide box the label is 110 wide and centered, which leaves 5 units on
            // each side.
            ftpLabel.Width = Width - 10;
            ftpLabel.Height = Height;
            ftpLabel.Center = Size / 2;
        }
    }

    public class CareerFtpViewController : ViewController
    {
        private CareerFtpView view;
        private ScreenStack screensController;
        private bool tryFindTrainingScreenController = true;
        private BaseTrainingScreenController trainingScreenController;

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<CareerFtpView>();
            screensController = UIController.Instance.ScreensController;
        }

        /// <summary>
        /// Returns the cached controller if there is one. Otherwise it searches the current
        /// training screen, at most once for each time a training screen appears on the stack.
        /// </summary>
        public BaseTrainingScreenController GetTrainingScreenController()
        {
            if (trainingScreenController != null)
            {
                return trainingScreenController;
            }

            // With no training screen on the stack the search is re-armed, so the next training
            // screen to appear gets searched once.
            if (!IsTrainingScreenCreated(out var trainingScreen))
            {
                tryFindTrainingScreenController = true;
                return null;
            }

            // This training screen was already searched and had no controller. The next search
            // waits until the screen leaves the stack.
            if (!tryFindTrainingScreenController)
            {
                return null;
            }

            tryFindTrainingScreenController = false;
            
            Log.Info("Searching BaseTrainingScreenController component...");
            var screenController = trainingScreen.GetComponent<BaseTrainingScreenController>();
            if (screenController != null)
            {
                trainingScreenController = screenController;
            }
            return trainingScreenController;
        }

        void Update()
        {
            UpdateCareerFtp();
        }

        private void UpdateCareerFtp()
        {
            // Asked each frame; GetTrainingScreenController searches once per training screen.
            if (GetTrainingScreenController() == null)
            {
                return;
            }

            // Reads happen only on frames whose count is a multiple of 10, e.g. about 6 refreshes
            // a second at 60 fps.
            if (Time.frameCount % 10 != 0)
            {
                return;
            }

            // The first matching case wins, so case order matters if these types inherit from one
            // another. Any other controller type shows 0.
            var data = trainingScreenController switch
            {
                WorkoutTrainingScreenController workoutCtrl => workoutCtrl.CareerInfoDebugValues.CurrnetCareerFTP,
                FreeWorkoutTrainingScreenController fwCtrl => fwCtrl.CareerInfoDebugValues.CurrnetCareerFTP,
                TrainingScreenController trainCtrl => trainCtrl.CareerInfoDebugValues.CurrnetCareerFTP,
                _ => 0
            };
            view.SetCareerFtp(data);
        }

        /// <summary>
        /// When no BaseTrainingScreen is on the stack, or there was no stack at Awake, screen is
        /// null and the result is false.
        /// </summary>
        private bool IsTrainingScreenCreated(out BaseTrainingScreen screen)
        {
            if (screensController == null)
            {
                screen = null;
                return false;
            }
            
            screen = screensController.Screens.Find(s => s is BaseTrainingScreen) as BaseTrainingScreen;
            return screen != null;
        }
    }
}
