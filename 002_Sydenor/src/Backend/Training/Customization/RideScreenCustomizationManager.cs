/*
 * Stores ride screen layouts inside the user's remote settings, keyed by ride screen variant, and
 * hands out each widget's customization. Every Get and Set pair funnels through the private Get
 * and Set helpers, which take a selector over one variant's RideScreenCustomization. Get only
 * reads, using a fresh customization when the variant has none. Set changes the settings inside a
 * SaveRemoteSettings callback, creating the dictionary and the variant's entry on first use. A
 * widget that was never set is filled in with its default, which depends on the variant for some
 * widgets and not for others.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Customization
{
    /// <summary>
    /// Widget getters never return a customization missing its defaults, and each Set overload with
    /// an Action hands its callback a non-null widget.
    /// </summary>
    public interface IRideScreenCustomizationManager
    {
        bool GetJustRideUIVisibility();
        void SetJustRideUIVisibility(bool visible);

        MainWidgetCustomization GetMainWidget(RideScreenVariant variant);
        void SetMainWidget(RideScreenVariant variant, Action<MainWidgetCustomization> change);
        NearbyRidersWidgetCustomization GetNearbyRidersWidget(RideScreenVariant variant);
        void SetNearbyRidersWidget(RideScreenVariant variant, Action<NearbyRidersWidgetCustomization> change);
        RiderLabelsCustomization GetRiderLabels(RideScreenVariant variant);
        void SetRiderLabels(RideScreenVariant variant, Action<RiderLabelsCustomization> change);
        PauseButtonWidgetCustomization GetPauseButtonWidget(RideScreenVariant variant);
        void SetPauseButtonWidget(RideScreenVariant variant, Action<PauseButtonWidgetCustomization> change);
        /// <summary>
        /// Unlike the Action overload, replace receives the stored widget as it is, possibly null,
        /// and its result is stored as is.
        /// </summary>
        void SetPauseButtonWidget(RideScreenVariant variant, Func<PauseButtonWidgetCustomization, PauseButtonWidgetCustomization> replace);
        DraftingWidgetCustomization GetDraftingWidget(RideScreenVariant variant);
        void SetDraftingWidget(RideScreenVariant variant, Action<DraftingWidgetCustomization> change);
        ClimbWidgetCustomization GetClimbWidget(RideScreenVariant variant);
        void SetClimbWidget(RideScreenVariant variant, Action<ClimbWidgetCustomization> change);
        void SetClimbWidget(RideScreenVariant variant, Func<ClimbWidgetCustomization, ClimbWidgetCustomization> replace);
        RouteClimbsWidgetCustomization GetRouteClimbsWidget(RideScreenVariant variant);
        void SetRouteClimbsWidget(RideScreenVariant variant, Action<RouteClimbsWidgetCustomization> change);
        InRideInstructionsWidgetCustomization GetInRideInstructionsWidget(RideScreenVariant variant);
        void SetInRideInstructionsWidget(RideScreenVariant variant, Action<InRideInstructionsWidgetCustomization> change);
        WorkoutProgressWidgetCustomization GetWorkoutProgressWidget(RideScreenVariant variant);
        void SetWorkoutProgressWidget(RideScreenVariant variant, Action<WorkoutProgressWidgetCustomization> change);
    }

    /// <summary>
    /// Keeps the ride screen layouts in the user's remote settings, one per kind of ride screen; a
    /// widget never customized has its defaults. A change is saved at once.
    /// </summary>
    public class RideScreenCustomizationManager : IRideScreenCustomizationManager
    {
        /// <summary>
        /// Every read and write goes through this manager's remote settings; the class itself holds
        /// no layout state.
        /// </summary>
        private readonly IUserSettingsManager userSettingsManager;

        public RideScreenCustomizationManager(IUserSettingsManager userSettingsManager)
        {
            this.userSettingsManager = userSettingsManager;
        }

        public bool GetJustRideUIVisibility() => userSettingsManager.GetRemoteSettings().JustRideUIVisibility;

        /// <summary>
        /// The callback reports whether it changed anything: false when the flag already equals
        /// visible, true after assigning it.
        /// </summary>
        public void SetJustRideUIVisibility(bool visible) =>
            userSettingsManager.SaveRemoteSettingsIf(s =>
            {
                if (s.JustRideUIVisibility == visible)
                    return false;
                s.JustRideUIVisibility = visible;
                return true;
            });

        /// <summary>
        /// MainWidget, NearbyRidersWidget, PauseButtonWidget, DraftingWidget and ClimbWidget get
        /// defaults from CreateDefault(v), so they can differ by variant. RiderLabels, RouteClimbs,
        /// InRideInstructions and WorkoutProgress use a plain constructor, which gives the same
        /// default for every variant.
        /// </summary>
        public MainWidgetCustomization GetMainWidget(RideScreenVariant v) => Get(v, c => c.MainWidget ??= MainWidgetCustomization.CreateDefault(v));
        public void SetMainWidget(RideScreenVariant v, Action<MainWidgetCustomization> change) => Set(v, c => change(c.MainWidget ??= MainWidgetCustomization.CreateDefault(v)));

        public NearbyRidersWidgetCustomization GetNearbyRidersWidget(RideScreenVariant v) => Get(v, c => c.NearbyRidersWidget ??= NearbyRidersWidgetCustomization.CreateDefault(v));
        public void SetNearbyRidersWidget(RideScreenVariant v, Action<NearbyRidersWidgetCustomization> change) => Set(v, c => change(c.NearbyRidersWidget ??= NearbyRidersWidgetCustomization.CreateDefault(v)));

        public RiderLabelsCustomization GetRiderLabels(RideScreenVariant v) => Get(v, c => c.RiderLabels ??= new RiderLabelsCustomization());
        public void SetRiderLabels(RideScreenVariant v, Action<RiderLabelsCustomization> change) => Set(v, c => change(c.RiderLabels ??= new RiderLabelsCustomization()));

        public PauseButtonWidgetCustomization GetPauseButtonWidget(RideScreenVariant v) => Get(v, c => c.PauseButtonWidget ??= PauseButtonWidgetCustomization.CreateDefault(v));
        public void SetPauseButtonWidget(RideScreenVariant v, Action<PauseButtonWidgetCustomization> change) => Set(v, c => change(c.PauseButtonWidget ??= PauseButtonWidgetCustomization.CreateDefault(v)));
        /// <summary>
        /// No default is created here, so replacing a never-set pause button passes null to
        /// replace.
        /// </summary>
        public void SetPauseButtonWidget(RideScreenVariant v, Func<PauseButtonWidgetCustomization, PauseButtonWidgetCustomization> replace) => Set(v, c => c.PauseButtonWidget = replace(c.PauseButtonWidget));

        public DraftingWidgetCustomization GetDraftingWidget(RideScreenVariant v) => Get(v, c => c.DraftingWidget ??= DraftingWidgetCustomization.CreateDefault(v));
        public void SetDraftingWidget(RideScreenVariant v, Action<DraftingWidgetCustomization> change) => Set(v, c => change(c.DraftingWidget ??= DraftingWidgetCustomization.CreateDefault(v)));

        public ClimbWidgetCustomization GetClimbWidget(RideScreenVariant v) => Get(v, c => c.ClimbWidget ??= ClimbWidgetCustomization.CreateDefault(v));
        public void SetClimbWidget(RideScreenVariant v, Action<ClimbWidgetCustomization> change) => Set(v, c => change(c.ClimbWidget ??= ClimbWidgetCustomization.CreateDefault(v)));
        /// <summary>
        /// Like the pause button replace overload, this passes the current ClimbWidget, possibly
        /// null, and stores whatever replace returns.
        /// </summary>
        public void SetClimbWidget(RideScreenVariant v, Func<ClimbWidgetCustomization, ClimbWidgetCustomization> replace) => Set(v, c => c.ClimbWidget = replace(c.ClimbWidget));

        public RouteClimbsWidgetCustomization GetRouteClimbsWidget(RideScreenVariant v) => Get(v, c => c.RouteClimbsWidget ??= new RouteClimbsWidgetCustomization());
        public void SetRouteClimbsWidget(RideScreenVariant v, Action<RouteClimbsWidgetCustomization> change) => Set(v, c => change(c.RouteClimbsWidget ??= new RouteClimbsWidgetCustomization()));

        public InRideInstructionsWidgetCustomization GetInRideInstructionsWidget(RideScreenVariant v) => Get(v, c => c.InRideInstructionsWidget ??= new InRideInstructionsWidgetCustomization());
        public void SetInRideInstructionsWidget(RideScreenVariant v, Action<InRideInstructionsWidgetCustomization> change) => Set(v, c => change(c.InRideInstructionsWidget ??= new InRideInstructionsWidgetCustomization()));

        public WorkoutProgressWidgetCustomization GetWorkoutProgressWidget(RideScreenVariant v) => Get(v, c => c.WorkoutProgressWidget ??= new WorkoutProgressWidgetCustomization());
        public void SetWorkoutProgressWidget(RideScreenVariant v, Action<WorkoutProgressWidgetCustomization> change) => Set(v, c => change(c.WorkoutProgressWidget ??= new WorkoutProgressWidgetCustomization()));

        /// <summary>
        /// When there is no dictionary or no entry for the variant, the selector runs on a new
        /// RideScreenCustomization that is not stored, so the default is built again on every call.
        /// On an existing entry, the selector's ??= writes the default into that entry object.
        /// </summary>
        private T Get<T>(RideScreenVariant variant, Func<RideScreenCustomization, T> widget)
        {
            var all = userSettingsManager.GetRemoteSettings().RideScreenCustomizations ?? new Dictionary<RideScreenVariant, RideScreenCustomization>();
            return widget(all.TryGetValue(variant, out var customization) ? customization : new RideScreenCustomization());
        }

        /// <summary>
        /// Runs inside SaveRemoteSettings, so creating the entry and applying the change form one
        /// save.
        /// </summary>
        private void Set(RideScreenVariant variant, Action<RideScreenCustomization> change) =>
            userSettingsManager.SaveRemoteSettings(s =>
            {
                // The dictionary may be absent in settings that have never held a layout.
                s.RideScreenCustomizations ??= new Dictionary<RideScreenVariant, RideScreenCustomization>();
                // On the first change for a variant, its entry is created and registered before
                // change runs, so the change lands in the saved dictionary.
                if (!s.RideScreenCustomizations.TryGetValue(variant, out var customization))
                    s.RideScreenCustomizations[variant] = customization = new RideScreenCustomization();
                change(customization);
            });
    }
}
