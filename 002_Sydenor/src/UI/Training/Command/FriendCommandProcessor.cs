/*
 * Turns a teleport-to-friend app command into a training start. It either starts training right
 * away at a friend's position, or first looks up an event and then starts training that follows
 * the friend. Both paths end by sending a StartTrainingCommand through the shared UIController
 * dispatcher. The event manager given to the constructor is used only by the follow path.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Event;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.AppCommand;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.Backend;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Training.Command
{
    public class FriendCommandProcessor : AppCommandProcessorBase<TeleportToFriendCommand>
    {
        private IEventManager eventManager;

        public FriendCommandProcessor(IEventManager eventManager)
        {
            // A missing event manager fails at construction, so ProcessFollow never has to check
            // it.
            this.eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
        }

        public override void Process(TeleportToFriendCommand command)
        {
            // Command types not listed here fall through the switch and do nothing.
            switch (command.Type)
            {
                case TeleportToFriendCommand.TeleportType.TeleportToFriend:
                    ProcessTeleport(command.FriendFirebaseUid, command.RouteId);
                    break;
                
                case TeleportToFriendCommand.TeleportType.FollowFriend:
                    // The task is passed to AsyncCall and not awaited, so Process can return
                    // before the event lookup and the dispatch have finished.
                    ProcessFollow(command.FriendFirebaseUid, command.RouteId, command.EventId).AsyncCall();
                    break;
            }
        }

        private void ProcessTeleport(string friendFirebaseUid, int routeId)
        {
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(TrainingPrepareSettingsData.CreateTeleportToRider(friendFirebaseUid, routeId)));
        }
        
        private async Task ProcessFollow(string friendFirebaseUid, int routeId, string eventId)
        {
            // The follow settings use the Id from the fetched detail, not the eventId argument.
            var eventDetail = await eventManager.GetEventDetailAsync(eventId);
            
            // If no event detail comes back, the user sees an error toast and no training is
            // started.
            if (eventDetail is null)
            {
                var toast = new Toast(I18n.Get("EventErrorMessage"), ToastStyle.Error);
                toast.Show();
                return;
            }
            
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(TrainingPrepareSettingsData.CreateFollowRider(friendFirebaseUid, routeId, eventDetail.Id)));
        }
    }
}
