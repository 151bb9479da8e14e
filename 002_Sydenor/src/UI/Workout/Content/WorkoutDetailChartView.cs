/*
 * Shows the workout's chart for a given FTP and lets the user change or edit that FTP from the
 * chart. Populate picks the FTP: the workout manager's target FTP for an FTP test, otherwise the
 * user's FTP from the data. FTP changes made on the chart are saved to the user profile. The edit
 * action opens the workout settings screen for this workout and its route.
 */
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Content {
    public class WorkoutDetailChartView : SingleDataContainerView<DetailPageDataGraphContainer<WorkoutChartViewModel>> {
        WorkoutChart graph;
        private IWorkoutManager workoutManager;
        private IUserProfileManager userProfileManager;

        /// <summary>
        /// Services are resolved in Awake so that Populate and the chart callbacks can use them.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            workoutManager = IoC.Get<IWorkoutManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
        }

        protected override void Initialize() {
            base.Initialize();
            LayoutChildrenMode = UIRect.LayoutChildrenModeType.Width;
            graph = UIRect.Create<WorkoutChart>(transform);
            graph.BackgroundColor = Colors.Design3.Background.Canvas;
            graph.EditFtp = ShowWorkoutOptionsPanel;
            graph.FtpChanged = OnFtpChanged;
        }

        protected override void Populate() {
            base.Populate();
            var currentFtp = ContentContainer.Data.IsFtpTest
                ? workoutManager.GetTargetFtp()
                : ContentContainer.Data.UserFtp;
            graph.Set(ContentContainer.Data, 
                ContentContainer.Data.UserWeight, 
                currentFtp);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // The chart's width ends as the full HorizontalSpace because the later Width
            // assignment overrides the one set through Size; the 447 height and the 80 top offset
            // stay. The view's height then follows the chart's bottom plus 16.
            float usableWidth = HorizontalSpace - 80f;
            graph.Size = new Vector2(usableWidth, 447);
            graph.Position = new Vector2(LeftMargin, 80f);
            graph.Left = LeftMargin;
            graph.Width = HorizontalSpace;
            Height = GetLowestItemBottom() + 16f;
        }

        void ShowWorkoutOptionsPanel() {
            // Passes whether the route can be changed, so the settings screen receives the same
            // route constraint as the action row.
            Screens.Push(new WorkoutSettingsScreenAddress(ContentContainer.Data.Id, ContentContainer.Data.RouteId, ContentContainer.Data.RouteCanBeChanged));
        }
        
        private void OnFtpChanged(int newFtp) {
            // SaveIf receives a callback that sets the new FTP on the profile builder and returns
            // the result of Done.
            userProfileManager.SaveIf(u => {
                u.WithFtp(newFtp);
                return u.Done();
            });
        }

        /// <summary>
        /// Always reports navigable content, and navigation is handed to the chart.
        /// </summary>
        public override bool HasNodes() {
            return true;
        }

        public override void Navigation(UINavigation navigation, Node.NavBox surroundings) {
            graph.Navigation(navigation, surroundings);
        }
    }
}
