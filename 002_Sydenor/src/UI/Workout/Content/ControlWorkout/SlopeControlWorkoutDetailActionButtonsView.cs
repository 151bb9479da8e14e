/*
 * Builds the slope control workout action strip: a start button, a route picker and a start-slope
 * adjuster. It adds its controller to the same object and binds the start button, route action and
 * slope callback to it. On Populate it passes the page data to the controller, which fills the
 * widgets through SetRoute and SetSlope. GetNodes lists the navigable elements in display order.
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
    public class SlopeControlWorkoutDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<SlopeControlWorkoutButtonsViewModel>>
    {
        private SimpleButton startWorkoutButton;
        private ChangeRouteActionButtonsWidget changeRouteWidget;
        private SlopeAdjustWidget startSlopeWidget;
        
        private SlopeControlWorkoutDetailActionButtonsController Controller { get; set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            // AddComponent places the controller beside this view so its Awake can find the view.
            // The callbacks below need the instance to exist already.
            Controller = this.AddComponent<SlopeControlWorkoutDetailActionButtonsController>();
            
            startWorkoutButton = AddButton("startWorkoutButton", ButtonStyles.Accent.Jumbo, I18n.Get("StartWorkoutButton"), null, Controller.StartWorkout);

            changeRouteWidget = this.AddButton<ChangeRouteActionButtonsWidget>(UIRect.Create<ChangeRouteActionButtonsWidget>(transform, "changeRouteWidget"));
            changeRouteWidget.SetTitle(I18n.Get("WorkoutDetailHeaderRouteName"));
            changeRouteWidget.ChangeRouteAction = Controller.ChangeRoute;
            // This relays the route widget's navigation-update request to listeners of this view,
            // if there are any.
            changeRouteWidget.NeedsNavigationUpdate += () => NeedsNavigationUpdate?.Invoke();
            
            startSlopeWidget = this.AddButton<SlopeAdjustWidget>(UIRect.Create<SlopeAdjustWidget>(transform, "startSlopeWidget"));
            startSlopeWidget.SetTitle(I18n.Get("SlopeControlWorkoutDetailStartSlopeLabel"));
            // Unlike the power widget, no limits are set here; the widget clamps the slope itself
            // between -0.01 and 0.2.
            startSlopeWidget.SlopeChanged = Controller.UpdateStartSlope;
        }

        protected override void Populate()
        {
            base.Populate();
            
            // The controller's Set calls SetRoute and SetSlope back on this view.
            Controller.Set(ContentContainer.Data);
            
            NeedsLayoutChildren = true;
        }
        
        public void SetRoute(int routeId, string routeName)
        {
            changeRouteWidget.SetRoute(routeId, routeName, true);
            
            NeedsLayoutChildren = true;
        }

        public void SetSlope(float value)
        {
            // This expects a fraction, such as 0.03 for 3%; the widget multiplies by 100 only for
            // display.
            startSlopeWidget.SetSlope(value);
            
            NeedsLayoutChildren = true;
        }

        protected override List<Node> GetNodes(UINavigation navigation)
        {
            var nodes = new List<Node>()
            {
                navigation.Add(startWorkoutButton.ButtonComponent),
            };
            
            nodes.AddRange(changeRouteWidget.GetSelectables().Select(item => navigation.Add(item)));
            nodes.AddRange(startSlopeWidget.GetSelectables().Select(item => navigation.Add(item)));

            return nodes;
        }
    }
}
