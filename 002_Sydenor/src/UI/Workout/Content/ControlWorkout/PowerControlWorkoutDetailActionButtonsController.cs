/*
 * Drives the action buttons of a power control workout detail page. Set takes the page data, shows
 * its route, picks a start power of 60% of FTP and pushes both into the paired view. The view
 * calls UpdateStartPower when the user adjusts power, and calls StartWorkout or ChangeRoute from
 * its buttons. Route changes arrive later through Handle. StartWorkout packages the current route
 * and start power into training settings and dispatches a start command.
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
    public class PowerControlWorkoutDetailActionButtonsController : ViewController, IHandle<ControlWorkoutRouteChangedMessage>
    {
        /// <summary>
        /// These bounds are passed by the view to the power widget as its adjustable range.
        /// </summary>
        public const int MinPower = 0;
        public const int MaxPower = 2000;
        
        private int currentStartPower = 0;
        private PowerControlWorkoutButtonsViewModel workout;
        private PowerControlWorkoutDetailActionButtonsView view;
        private IRouteManager routeManager;
        private int currentRouteId;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<PowerControlWorkoutDetailActionButtonsView>();
            
            routeManager = IoC.Get<IRouteManager>()
                           ?? throw new Exception("routeManager not provided by IoC!");
        }

        public void Set(PowerControlWorkoutButtonsViewModel data)
        {
            workout = data;
            // workout is assigned first because SetRoute falls back to workout.RouteName when it
            // gets a null name.
            SetRoute(data.RouteId, workout.RouteName);

            // The cast truncates, so an FTP of 213 gives 127.8, which is stored as 127.
            var power = (int) (workout.Ftp * 0.6); // 60% of ftp
            view.SetPower(power);
            UpdateStartPower(power);
        }

        public void UpdateStartPower(int power)
        {
            currentStartPower = power;
            
            view.NeedsLayoutChildren = true;
        }

        private void SetRoute(int routeId, string routeName = null)
        {
            currentRouteId = routeId;
            
            view.SetRoute(currentRouteId, routeName ?? workout.RouteName);
        }
        
        public void StartWorkout()
        {
            // Until Set has run there is no workout, so a press before population does nothing.
            if (workout == null)
                return;
            
            var trainingData = new TrainingPrepareSettingsData()
            {
                RouteId = currentRouteId,
                ControlWorkoutTargetValue = currentStartPower,
                ControlWorkoutType = ControlWorkoutType.Power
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
            // Messages that arrive after destruction or carry a non-positive route id are ignored,
            // and the current route is kept.
            if (IsDestroyed || message.RouteId <= 0)
                return;

            SetRoute(message.RouteId, message.RouteName);
        }
    }
}
