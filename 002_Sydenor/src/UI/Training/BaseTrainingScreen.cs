/*
 * Provides the shared base for training screens and a set of rules that map a training type to the
 * features it allows. The screen creates its controller in Awake through the subclass's
 * CreateController. Initialize then builds the menu button, the optional experience and level-up
 * views from subclass factories, and a notification view whose controller is handed to the screen
 * controller. Initialize dereferences the controller, so it must run after Awake. The extension
 * methods read ActivityTrainingType; TutorialMode overrides several of them, and Unspecified is
 * decided from the event data.
 */
using Sydenor.Backend.Training.Settings;
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Training.Notifications;
using Sydenor.UI.Workout.Career;
using Sydenor.UI.Career;
using Sydenor.Utils;
using Sydenor.UI.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training
{
    public abstract class BaseTrainingScreen : BaseScreen
    {
        private const int LevelUpViewSize = 800;

        protected BaseTrainingScreenController controller;

        protected UIButton menuButton;
        protected TrainingNotificationView notificationView;
        protected BaseTrainingExperienceView experienceView;
        protected LevelUpRenderedTextureModelAnimatorView levelUpView;
        public BaseTrainingScreenController Controller => controller;

        /// <summary>
        /// Throws if read before Initialize has created the notification view.
        /// </summary>
        public bool IsNotificationVisible => notificationView.IsNotificationShown;

        /// <summary>
        /// Raised only after the base Close has run.
        /// </summary>
        public event Action Closed;

        protected override void Awake()
        {
            base.Awake();
            controller = CreateController();
        }
        
        protected override void Start()
        {
            base.Start();

            // Moving the level-up view to the last sibling draws it above children that subclasses
            // created after it.
            if(levelUpView != null)
            {
                levelUpView.SetAsLastSibling();
            }

            // Hides the updater toast of an enclosing UIController if one exists.
            var ctrl = GetComponentInParent<UIController>();
            if(ctrl != null)
            {
                ctrl.HideUpdaterToastNotification();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            KeepActive = true;

            menuButton = CreateMenuButton();
            // The handler is bound to the controller assigned in Awake, so that controller must
            // already exist here.
            menuButton.OnClick.AddListener(Controller.ShowMenu);
            
            // The experience and level-up views are optional. A subclass may return null, and
            // every later use checks for it.
            experienceView = CreateExperienceView();
            if (experienceView != null)
            {
                experienceView.name = "experienceView";
                experienceView.AllowsIconAutoRotation = true;
            }

            levelUpView = CreateLevelUpView();
            if(levelUpView != null)
            {
                levelUpView.name = "levelUpView";
                levelUpView.Size = new Vector2(LevelUpViewSize, LevelUpViewSize);
            }
            
            notificationView = UIRect.Create<TrainingNotificationView>(transform, "notificationView");
            // The notification view calls back here when it shows a notification, so its position
            // is set at that moment.
            notificationView.NotificationShowed = LayoutNotificationView;

            // Gives the screen controller access to the notification view's controller.
            controller.NotificationController = notificationView.Controller;

            this.AddComponent<MouseCursorScript>();
        }

        protected abstract BaseTrainingScreenController CreateController();

        protected abstract UIButton CreateMenuButton();

        public void SetExperience(int experience, float levelProgress, Color currentLevelColor)
        {
            if (experienceView != null)
            {
                experienceView.SetProgress(experience, levelProgress, currentLevelColor);
            }
        }

        protected abstract BaseTrainingExperienceView CreateExperienceView();

        protected abstract LevelUpRenderedTextureModelAnimatorView CreateLevelUpView();

        /// <summary>
        /// Brings the level-up view to the front, plays the animation with the given id and reports
        /// its length. Without a level-up view nothing plays and the duration is 0.
        /// </summary>
        public void PlayLevelUpAnimation(int id, out float animationDuration)
        {
            if(levelUpView != null)
            {
                this.levelUpView.SetAsLastSibling();
                this.levelUpView.PlayAnimation(id);
                animationDuration = this.levelUpView.GetCurrentAnimationLength();
            }
            else
            {
                animationDuration = 0f;
            }
        }

        public override void Close()
        {
            base.Close();
            Closed?.Invoke();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.menuButton.Layout(1, 0, 1, 0, 0, 10, 10, 0); //MenuButtonStyle

            //Layout level up view align to center
            if(levelUpView != null)
            {
                // Centers the level-up view on the screen; its size is fixed at 800 by 800 in
                // Initialize.
                levelUpView.Center = this.Size / 2;
            }
        }
 
        /// <summary>
        /// Centered horizontally and placed 80 from the top; subclasses may override this
        /// placement.
        /// </summary>
        protected virtual void LayoutNotificationView()
        {
            notificationView.CenterX = Width * 0.5f;
            notificationView.Top = 80;
        }

        public abstract void UpdateReverseTrialIndicator(int elapsed, int max, UnitSystem unitSystem);

        public void ShowTimeTrialBikeNotAllowed()
        {
            ToastFactory.Create(ToastStyle.Warning, I18n.Training.Get("timeTrialBikeNotAllowedForRace"))
                .Show();
        }
    }
    
    /// <summary>
    /// Maps a settings object to feature flags by ActivityTrainingType. TutorialMode takes
    /// precedence in IsJustRide, IsDraftingEnabled and IsRideNextAllowed, where it returns true. It
    /// also takes precedence in IsPinDragAllowed, IsPauseAllowed, IsFindRiderAllowed and
    /// IsRealityLevelChangeAllowed, where it returns false.
    /// </summary>
    public static class TrainingScreenSettingsExtensions
    {
        public static bool IsRaceMode(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType.IsRaceMode();
        }
        
        public static bool IsRaceOrTimeTrialMode(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType.IsRaceOrTimeTrialMode();
        }
        
        /// <summary>
        /// Race and GroupRide are events, and an Unspecified type counts as an event only when
        /// EventData is present.
        /// </summary>
        public static bool IsEventMode(this TrainingScreenSettings settings)
        {
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.Race:
                case ActivityTrainingType.GroupRide:
                    return true;
                
                case ActivityTrainingType.Unspecified:
                    //Legacy support
                    return settings.EventData != null;
            }

            return false;
        }

        /// <summary>
        /// The group ride title wins over the event title, empty titles are skipped, and null is
        /// returned when neither has a title.
        /// </summary>
        public static string EventName(this TrainingScreenSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.GroupRide?.Title))
            {
                return settings.GroupRide.Title;
            }
            
            if (!string.IsNullOrEmpty(settings.EventData?.Title))
            {
                return settings.EventData.Title;
            }

            return null;
        }

        /// <summary>
        /// Cooldown is a last part of race, where you can finish and get results
        /// </summary>
        public static bool IsCooldownEnabled(this TrainingScreenSettings settings)
        {
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.GroupRide:
                case ActivityTrainingType.Race:
                case ActivityTrainingType.RouteTimeTrial:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tutorial mode counts as a just-ride session whatever its type.
        /// </summary>
        public static bool IsJustRide(this TrainingScreenSettings settings)
        {
            if (settings.TutorialMode)
            {
                return true;
            }
            
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.Workout:
                case ActivityTrainingType.Route:
                case ActivityTrainingType.CreatorPreview:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unspecified is null-safe and falls back to false. Race reads EventData directly, so Race
        /// settings need EventData set.
        /// </summary>
        public static bool IsMultiLap(this TrainingScreenSettings settings)
        {
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.Unspecified: // Legacy support
                    return settings.EventData?.IsMultiLap ?? false;
                case ActivityTrainingType.Race:
                    return settings.EventData.IsMultiLap;
            }

            return false;
        }

        /// <summary>
        /// Warm up is a first part of race or group ride, where route is already visible
        /// but user isn't blocked from the route progress, can go back or forward
        /// </summary>
        public static bool IsWarmUpEnabled(this TrainingScreenSettings settings)
        {
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.Race:
                case ActivityTrainingType.GroupRide:
                case ActivityTrainingType.RouteTimeTrial:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Race and GroupRide default to drafting on when their event or group ride data is
        /// missing. Route always drafts, and other types never do.
        /// </summary>
        public static bool IsDraftingEnabled(this TrainingScreenSettings settings)
        {
            if(settings.TutorialMode)
            {
                return true;
            }
            
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.Race:
                    return settings.EventData?.Drafting ?? true;
                case ActivityTrainingType.GroupRide:
                    return settings.GroupRide?.Drafting ?? true;
                case ActivityTrainingType.Route:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// This is a deny list: only Race and GroupRide forbid ghost riders, so every other type,
        /// including Unspecified, allows them.
        /// </summary>
        public static bool AreGhostRidersAllowed(this TrainingScreenSettings settings)
        {
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.Race:
                case ActivityTrainingType.GroupRide:
                    return false;
            }

            return true;
        }

        public static bool IsRideNextAllowed(this TrainingScreenSettings settings)
        {
            if(settings.TutorialMode)
            {
                return true;
            }
            
            //Just route supports ride next function
            return settings.ActivityTrainingType == ActivityTrainingType.Route;
        }

        public static bool IsPinDragAllowed(this TrainingScreenSettings settings)
        {
            if(settings.TutorialMode)
            {
                return false;
            }
            
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.FreeRide:
                case ActivityTrainingType.Route:
                case ActivityTrainingType.CreatorPreview:
                    return true;
            }

            return false;
        }

        public static bool IsPauseAllowed(this TrainingScreenSettings settings)
        {
            if(settings.TutorialMode)
            {
                return false;
            }
            
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.FreeRide:
                case ActivityTrainingType.Route:
                case ActivityTrainingType.Workout:
                case ActivityTrainingType.CreatorPreview:
                    return true;
            }

            return false;
        }

        public static bool IsFindRiderAllowed(this TrainingScreenSettings settings)
        {
            if(settings.TutorialMode)
            {
                return false;
            }
            
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.FreeRide:
                case ActivityTrainingType.Route:
                    return true;
            }

            return false;
        }

        public static bool IsVirtualLeaderAllowed(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType == ActivityTrainingType.GroupRide;
        }

        /// <summary>
        /// GroupRide allows the change only in Reality mode and reads GroupRide without a null
        /// check, so those settings need GroupRide set.
        /// </summary>
        public static bool IsRealityLevelChangeAllowed(this TrainingScreenSettings settings)
        {
            if(settings.TutorialMode)
            {
                return false;
            }
            
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.FreeRide:
                case ActivityTrainingType.Route:
                case ActivityTrainingType.CreatorPreview:
                    return true;
                case ActivityTrainingType.GroupRide:
                    return settings.GroupRide.Mode == GroupRideMode.Reality;
            }

            return false;
        }

        /// <summary>
        /// Only RouteTimeTrial has a countdown, while Race and GroupRide get warm-up and cooldown
        /// without one.
        /// </summary>
        public static bool IsCountdownEnabled(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType == ActivityTrainingType.RouteTimeTrial;
        }

        /// <summary>
        /// This is a deny list like AreGhostRidersAllowed: Race, RouteTimeTrial and GroupRide are
        /// excluded, and all other types allow auto-pause.
        /// </summary>
        public static bool IsAutoPauseAllowed(this TrainingScreenSettings settings)
        {
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.Race:
                case ActivityTrainingType.RouteTimeTrial:
                case ActivityTrainingType.GroupRide:
                    return false;
            }

            return true;
        }
    }
}
