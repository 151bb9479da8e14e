/*
 * Turns CompApp action messages from the event aggregator into training start commands. The
 * constructor subscribes this object so its handlers begin on the UI thread, and Dispose
 * unsubscribes it. Each handler silently drops a message when the message or its Data is null.
 * Otherwise it builds a TrainingPrepareSettingsData for its action kind and sends a
 * StartTrainingCommand through the app command dispatcher. The ride, workout and control-workout
 * handlers need ItemId to parse as an int; when it does not, they log an error and dispatch
 * nothing.
 */
using System;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Utils.Training;

namespace Sydenor.Backend.CompApp
{
    public class CompAppActionsManager : IDisposable,
        IHandle<CompAppActionMessage<CompAppStartTrainingAction>>,
        IHandle<CompAppActionMessage<CompAppStartEventAction>>,
        IHandle<CompAppActionMessage<CompAppStartWorkoutAction>>,
        IHandle<CompAppActionMessage<CompAppStartControlWorkoutAction>>
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        private readonly IEventAggregator messenger;
        private readonly IAppCommandDispatcher appCommandDispatcher;

        public CompAppActionsManager(IEventAggregator messenger, IAppCommandDispatcher appCommandDispatcher)
        {
            this.messenger = messenger;
            this.appCommandDispatcher = appCommandDispatcher;
            
            messenger.SubscribeBeginOnUIThread(this);
        }
        
        void IHandle<CompAppActionMessage<CompAppStartTrainingAction>>.Handle(CompAppActionMessage<CompAppStartTrainingAction> message)
        {
            if (message?.Data == null)
            {
                return;
            }
            
            // ItemId arrives as a string: "42" becomes route 42, while "abc" or an empty string is
            // logged and ignored.
            if (!int.TryParse(message.Data.ItemId, out var intItemId))
            {
                Log.Error("Failed to parse route id: {ItemId}", message.Data.ItemId);
                return;
            }
            
            var data = TrainingPrepareSettingsData.CreateRide(intItemId);
            appCommandDispatcher.Dispatch(new StartTrainingCommand(data));
        }

        void IHandle<CompAppActionMessage<CompAppStartEventAction>>.Handle(CompAppActionMessage<CompAppStartEventAction> message)
        {
            if (message?.Data == null)
            {
                return;
            }

            // Unlike the other handlers, this one passes ItemId on as an unparsed string, together
            // with a fixed 0 and the message's Password.
            var data = TrainingPrepareSettingsData.CreateEvent(message.Data.ItemId, 0, message.Data.Password);
            appCommandDispatcher.Dispatch(new StartTrainingCommand(data));
        }
        
        void IHandle<CompAppActionMessage<CompAppStartWorkoutAction>>.Handle(CompAppActionMessage<CompAppStartWorkoutAction> message)
        {
            if (message?.Data == null)
            {
                return;
            }
            
            if (!int.TryParse(message.Data.ItemId, out var intItemId))
            {
                Log.Error("Failed to parse workout id: {ItemId}", message.Data.ItemId);
                return;
            }
            
            // Only ItemId is parsed here; RouteId is forwarded exactly as it arrives in the
            // message.
            appCommandDispatcher.Dispatch(new StartTrainingCommand(TrainingPrepareSettingsData.CreateWorkout(intItemId, message.Data.RouteId)));
        }

        void IHandle<CompAppActionMessage<CompAppStartControlWorkoutAction>>.Handle(CompAppActionMessage<CompAppStartControlWorkoutAction> message)
        {
            if (message?.Data == null)
            {
                return;
            }
            
            if (!int.TryParse(message.Data.ItemId, out var intItemId))
            {
                Log.Error("Failed to parse routeId id: {ItemId}", message.Data.ItemId);
                return;
            }
            
            // Builds the settings directly rather than through a factory method, setting only the
            // route id and the control workout target value and type.
            appCommandDispatcher.Dispatch(new StartTrainingCommand(new TrainingPrepareSettingsData()
            {
                RouteId = intItemId,
                ControlWorkoutTargetValue = message.Data.TargetValue,
                ControlWorkoutType = message.Data.Type
            }));
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes this object from the aggregator so that no further action message starts a
        /// training.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                messenger?.Unsubscribe(this);
            }
        }
    }
}
