/*
 * Drives the action buttons of a slope control workout detail page. Set stores the page data,
 * shows its route and a start slope of 0.03, and records that slope. The view later reports user
 * changes through UpdateStartSlope. StartWorkout sends the current route and slope as training
 * settings through a start command, while route changes come back through Handle.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout.ControlWorkout;
using Sydenor.Backend.Workout.ControlWorkout.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.Backend.Training.Command;
using Sydenor.UI.Training.Command;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Search.RouteSearch;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.Content.ControlWorkout
{
    public class SlopeControlWorkoutDetailActionButtonsController : ViewController, IHandle<ControlWorkoutRouteChangedMessage>
    {
        /// <summary>
        /// The slope is kept as a fraction, so 0.03 means 3%, and that fraction is what the widget
        /// and the training settings receive.
        /// </summary>
        private float currentStartSlope = 0;
        private SlopeControlWorkoutButtonsViewModel workout;
        private SlopeControlWorkoutDetailActionButtonsView view;
        private IRouteManager routeManager;
        private int currentRouteId;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<SlopeControlWorkoutDetailActionButtonsView>();
            
            routeManager = IoC.Get<IRouteManager>()
                           ?? throw new Exception("routeManager not provided by IoC!");
        }

        public void Set(SlopeControlWorkoutButtonsViewModel data)
        {
            workout = data;
            // workout must be assigned before SetRoute, whose null-name fallback reads
            // workout.RouteName.
            SetRoute(data.RouteId, workout.RouteName);
            
            var slope = 0.03f;     //3% slope
            view.SetSlope(slope);
            // The widget and this field are set separately so that the display and the value
            // StartWorkout sends start out equal.
            UpdateStartSlope(slope);
        }

        public void UpdateStartSlope(float slope)
        {
            currentStartSlope = slope;
            
            view.NeedsLayoutChildren = true;
        }

        private void SetRoute(int routeId, string routeName = null)
        {
            currentRouteId = routeId;
            
            view.SetRoute(currentRouteId, routeName ?? workout.RouteName);
        }
        
        public void StartWorkout()
        {
            // The press is ignored until Set has supplied a workout.
            if (workout == null)
                return;
            
            var trainingData = new TrainingPrepareSettingsData()
            {
                RouteId = currentRouteId,
                ControlWorkoutTargetValue = currentStartSlope,
                ControlWorkoutType = ControlWorkoutType.Slope
            };

            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(trainingData));
        }
        
        /// <summary>
        /// This leaves currentRouteId untouched; the route only changes when Handle receives a
        /// message.
        /// </summary>
        public void ChangeRoute()
        {
            var routeSearchScreen = UitkScreensManager.Instance.InstantiateScreen<RouteSearchScreen>();
            routeSearchScreen.SetForWorkoutSelection("control-workout");
            
            Screens.Push(routeSearchScreen);
        }

        public void Handle(ControlWorkoutRouteChangedMessage message)
        {
            // Messages that arrive after destruction or carry a non-positive route id are dropped.
            if (IsDestroyed || message.RouteId <= 0)
                return;

            SetRoute(message.RouteId, message.RouteName);
        }
    }
}
