/*
 * Hosts the workout settings panel as a 960-wide overlay pinned to the right edge; Escape closes
 * it. SetAddress must receive a WorkoutSettingsScreenAddress. It stores the address, builds the
 * screen's analytics data, and hands the workout id, route id and route-change flag to the panel's
 * controller. Navigation requests from the panel set this screen's NeedsUpdateNavigation flag and
 * are served by delegating to the panel.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using PeldaRia.Analytics;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Dialogs.WorkoutSettings
{
    public class WorkoutSettingsOverlayScreen : OverlayScreenWithNavigation, IAddressableScreen, IHighResScreen
    {
        private WorkoutSettingsPanelView workoutSettingsPanelView;
        private IViewAnalyticDataFactory viewAnalyticDataFactory;
        private IAddressableViewAnalyticsData analyticsData;
        
        private OverlayScreenController controller;

        protected override void Awake()
        {
            base.Awake();
            controller = this.AddComponent<OverlayScreenController>();
            // Resolved in Awake because SetAddress builds the analytics data from it.
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Overlay;
            CloseOnEscape = true;
            workoutSettingsPanelView = Create<WorkoutSettingsPanelView>(transform, "workoutSettingsPanelView");
            // The panel only raises the flag; the rebuild runs through this screen's navigation
            // update and ends in InnerNavigation.
            workoutSettingsPanelView.NeedsUpdateNavigation = () => { NeedsUpdateNavigation = true; };
        }

        protected override void Start()
        {
            base.Start();
            workoutSettingsPanelView.SetTitle(I18n.Get("SetYourWorkoutLabel"));
            workoutSettingsPanelView.OnClose(Close);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Full screen height, a fixed width of 960, aligned to the right edge.
            workoutSettingsPanelView.Size = new Vector2(960f, Height);
            workoutSettingsPanelView.Right = Width;
        }

        public IScreenAddress Address { get; private set; }

        public void SetAddress(IScreenAddress address)
        {
            // Any other address type is rejected with ArgumentOutOfRangeException before any state
            // changes.
            if (address is not WorkoutSettingsScreenAddress typedAddress)
            {
                throw new ArgumentOutOfRangeException(nameof(address),
                    $"For {GetType().Name} is expected address of {nameof(WorkoutSettingsScreenAddress)}");
            }
            
            // The address is stored first, and the analytics data is built from it.
            Address = address;
            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(Address);
            
            this.controller.OnAddressChanged();
            workoutSettingsPanelView.Controller.SetWorkout(typedAddress.WorkoutId, typedAddress.RouteId, typedAddress.RouteCanBeChanged);
            // The panel's analytic path is this screen's address extended with the panel's
            // component name.
            workoutSettingsPanelView.AnalyticPath =
                new ViewAddressableViewAnalyticsData(Address.WithComponent(WorkoutSettingsPanelView.WorkoutSettingsPanelViewAddressComponentName).Path);
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Null until SetAddress has run.
        /// </summary>
        public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;

        protected override void InnerNavigation(UINavigation navigation)
        {
            workoutSettingsPanelView.UpdateNavigation(navigation);
        }
    }
}
