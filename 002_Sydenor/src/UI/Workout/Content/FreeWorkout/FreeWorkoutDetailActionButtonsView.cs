/*
 * Builds the action bar of a free workout detail page: a start button, a route picker and a
 * start-power stepper, each wired to a controller component added in Initialize. Populate hands
 * the page's view model to the controller. SetRoute and SetPower update what the widgets show and
 * ask for a relayout. GetNodes registers the start button and then every selectable of the route
 * and power widgets with navigation.
 */
using PeldaRia.UI;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Content.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Content.FreeWorkout
{
    public class FreeWorkoutDetailActionButtonsView :
        ActionButtonsView<DetailPageButtonsContainer<FreeWorkoutViewModel>>
    {
		private SimpleButton startWorkoutButton;
		private ChangeRouteActionButtonsWidget changeRouteWidget;
		private AdjustValueActionButtonsWidget startPowerWidget;

		private FreeWorkoutDetailActionButtonsController Controller { get; set; }

		protected override void Initialize()
        {
			base.Initialize();
			// The controller is added first because the buttons below are bound to its methods.
			this.Controller = this.AddComponent<FreeWorkoutDetailActionButtonsController>();

			this.startWorkoutButton = this.AddButton(
				"startWorkoutButton",
				ButtonStyles.Accent.Jumbo,
				I18n.Get("StartWorkoutButton"),
				null,
				this.Controller.StartWorkout);

			// The widget is created as a child of this view and then added as a button.
			this.changeRouteWidget = this.AddButton<ChangeRouteActionButtonsWidget>(UIRect.Create<ChangeRouteActionButtonsWidget>(this.transform, "changeRouteWidget"));
			this.changeRouteWidget.SetTitle(I18n.Get("FreeWorkoutDetailWorkoutRouteLabel"));
			this.changeRouteWidget.ChangeRouteAction = this.Controller.ChangeRoute;

			this.startPowerWidget = this.AddButton<AdjustValueActionButtonsWidget>(UIRect.Create<AdjustValueActionButtonsWidget>(this.transform, "startPowerWidget"));
			this.startPowerWidget.SetTitle(I18n.Get("FreeWorkoutDetailStartPowerLabel"));
			this.startPowerWidget.PlusAction = this.Controller.IncreasePower;
			// Holding plus or minus calls the rapid methods, and a tap calls the single-step ones.
			this.startPowerWidget.PlusHoldAction = this.Controller.IncreasePowerRapidly;
			this.startPowerWidget.MinusAction = this.Controller.DecreasePower;
			this.startPowerWidget.MinusHoldAction = this.Controller.DecreasePowerRapidly;
		}

		protected override void Populate()
		{
			base.Populate();
			// Data is the FreeWorkoutViewModel given by the container's generic type.
			this.Controller.Set(this.ContentContainer.Data);
			this.NeedsLayoutChildren = true;
		}

		public async Task SetRoute(int routeId, string routeName)
		{
			this.changeRouteWidget.SetRoute(routeId, routeName, true);
			this.NeedsLayoutChildren = true;
		}

		public void SetPower(string value)
		{
			this.startPowerWidget.SetValue(value);
			this.NeedsLayoutChildren = true;
		}

		protected override List<Node> GetNodes(UINavigation navigation)
		{
			var nodes = new List<Node>
			{
				navigation.Add(this.startWorkoutButton.ButtonComponent)
			};
			// Each widget can supply several selectables, and every one becomes its own navigation
			// node.
			nodes.AddRange(this.changeRouteWidget.GetSelectables().Select(item => navigation.Add(item)));
			nodes.AddRange(this.startPowerWidget.GetSelectables().Select(item => navigation.Add(item)));
			return nodes;
		}
	}
}
