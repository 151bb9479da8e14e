/*
 * Builds the action-button strip of a power control workout detail page: a start button, a route
 * picker widget and a start-power adjuster. It attaches its own controller component and wires the
 * widget callbacks to it. On Populate it hands the page data to the controller, which calls back
 * SetRoute and SetPower to fill the widgets. Each setter flags a relayout, and GetNodes defines
 * the navigation order.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.ControlWorkout.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Content.Widgets;
using PeldaRia.UI;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Content.ControlWorkout
{
    public class PowerControlWorkoutDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<PowerControlWorkoutButtonsViewModel>>
    {
        private SimpleButton startWorkoutButton;
        private ChangeRouteActionButtonsWidget changeRouteWidget;
        private FtpAdjustWidget startPowerWidget;
        
        private PowerControlWorkoutDetailActionButtonsController Controller { get; set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            // The controller is added to this same object, so its Awake finds this view with
            // GetComponent. It must exist before the callbacks below take its methods.
            Controller = this.AddComponent<PowerControlWorkoutDetailActionButtonsController>();
            
            startWorkoutButton = AddButton("startWorkoutButton", ButtonStyles.Accent.Jumbo, I18n.Get("StartWorkoutButton"), null, Controller.StartWorkout);

            changeRouteWidget = this.AddButton<ChangeRouteActionButtonsWidget>(UIRect.Create<ChangeRouteActionButtonsWidget>(transform, "changeRouteWidget"));
            changeRouteWidget.SetTitle(I18n.Get("WorkoutDetailHeaderRouteName"));
            changeRouteWidget.ChangeRouteAction = Controller.ChangeRoute;
            // This forwards the route widget's request to this view's own NeedsNavigationUpdate,
            // and does nothing when no one listens.
            changeRouteWidget.NeedsNavigationUpdate += () => NeedsNavigationUpdate?.Invoke();
            
            startPowerWidget = this.AddButton<FtpAdjustWidget>(UIRect.Create<FtpAdjustWidget>(transform, "startPowerWidget"));
            startPowerWidget.SetTitle(I18n.Get("PowerControlWorkoutDetailStartPowerLabel"));
            // The adjustable start power is limited to the range 0 through 2000.
            startPowerWidget.UpdateLimits(PowerControlWorkoutDetailActionButtonsController.MinPower, PowerControlWorkoutDetailActionButtonsController.MaxPower);
            startPowerWidget.FtpChanged = Controller.UpdateStartPower;
        }

        protected override void Populate()
        {
            base.Populate();
            
            // This triggers the controller's Set, which calls back into SetRoute and SetPower
            // before the relayout is requested here.
            Controller.Set(ContentContainer.Data);
            
            NeedsLayoutChildren = true;
        }
        
        public void SetRoute(int routeId, string routeName)
        {
            changeRouteWidget.SetRoute(routeId, routeName, true);
            
            NeedsLayoutChildren = true;
        }

        public void SetPower(int value)
        {
            startPowerWidget.SetFtp(value);
            
            NeedsLayoutChildren = true;
        }

        protected override List<Node> GetNodes(UINavigation navigation)
        {
            // The navigation order is the start button first, then the route widget's selectables,
            // then the power widget's.
            var nodes = new List<Node>()
            {
                navigation.Add(startWorkoutButton.ButtonComponent),
            };
            
            nodes.AddRange(changeRouteWidget.GetSelectables().Select(item => navigation.Add(item)));
            nodes.AddRange(startPowerWidget.GetSelectables().Select(item => navigation.Add(item)));

            return nodes;
        }
    }
}
