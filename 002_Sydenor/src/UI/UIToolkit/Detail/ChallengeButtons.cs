/*
 * Drives the action buttons on a challenge detail page: join, ride next, more info and leave. Set
 * stores the container's view model and shows each button according to sign-up state, completion,
 * the time window and the platform. Each handler then reads that stored model and either
 * dispatches an app command or opens a URL. If Set has not yet supplied data, handlers log an
 * error and stop.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Challenge.Command;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Util;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class ChallengeButtons : DetailContainerScript
    {
        private readonly Button joinButton;
        private readonly Button rideNextButton;
        private readonly Button moreInfoButton;
        private readonly Button leaveButton;

        private ChallengeButtonsViewModel data;
        private readonly SydenorUrlProvider urlProvider;

        /// <summary>
        /// True only when the user is signed up, the current time lies within the start and end
        /// dates inclusive, and at least one segment is unfinished and is a route or a workout;
        /// RideNext selects with the same condition.
        /// </summary>
        private bool CanRideNext => data.IsSigned && DateTimeUtils.Now >= data.StartDateTime && DateTimeUtils.Now <= data.EndDateTime && data.ChallengeSegments.Any(x => !x.Finished && x.SegmentType is ChallengeSegmentType.Route or ChallengeSegmentType.Workout);

        /// <summary>
        /// Wires the buttons through the other constructor first, then hands over the container.
        /// </summary>
        public ChallengeButtons(VisualElement root, DetailPageButtonsContainer<ChallengeButtonsViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public ChallengeButtons(VisualElement root) : base(root)
        { 
            // Set is registered as the handler for containers of this exact generic type.
            RegisterContainerLoaded<DetailPageButtonsContainer<ChallengeButtonsViewModel>>(Set);

            urlProvider = IoC.Get<SydenorUrlProvider>();

            joinButton = root.AssertQ<Button>("JoinButton");
            rideNextButton = root.AssertQ<Button>("RideNextButton");
            moreInfoButton = root.AssertQ<Button>("MoreInfoButton");
            leaveButton = root.AssertQ<Button>("LeaveButton");

            joinButton.AsyncClicked(JoinChallenge, "joinbutton");
            rideNextButton.Clicked(RideNext, "ridenextbutton");
            moreInfoButton.AsyncClicked(MoreInfo, "moreinfobutton");
            leaveButton.Clicked(ShowLeaveDialog, "leavebutton");
        }

        public void Set(DetailPageButtonsContainer<ChallengeButtonsViewModel> container)
        {
            data = container.Data;

            joinButton.SetDisplay(!data.IsSigned);
            rideNextButton.SetDisplay(CanRideNext);
            // More info opens a web page, and the button is hidden on tvOS.
            moreInfoButton.SetDisplay(!Platform.IsTvOs);
            // Leaving is offered only to signed-up users who have not completed the challenge.
            leaveButton.SetDisplay(data.IsSigned && !data.IsCompleted);
        }
        
        private async Task JoinChallenge()
        {
            if (data == null)
            {
                Log.Error($"No challenge data!");
                return;
            }

            UIController.Instance.AppCommandDispatcher.Dispatch(new RegisterForChallengeCommand(data.Id));
            // The returned task finishes ten seconds after the registration command is dispatched,
            // not when registration completes.
            await Task.Delay(TimeSpan.FromSeconds(10));
        }

        public void RideNext()
        {
            if (data == null)
            {
                Log.Error($"No challenge data!");
                return;
            }

            // Takes the first matching segment in list order; First throws when none matches, and
            // the button is shown only when CanRideNext found one.
            ChallengeSegmentItem item = data.ChallengeSegments.First(x => !x.Finished && x.SegmentType is ChallengeSegmentType.Route or ChallengeSegmentType.Workout);

            // Route segments start a ride of that segment's route; any other matching segment is a
            // workout and starts that workout.
            if (item.SegmentType == ChallengeSegmentType.Route)
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(TrainingPrepareSettingsData.CreateRide(item.RouteId, false, false, false)));
            }
            else
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(TrainingPrepareSettingsData.CreateWorkout(item.WorkoutId, 0, false)));
            }
        }

        public async Task MoreInfo()
        {
            if (data == null)
            {
                Log.Error($"No challenge data!");
                return;
            }
            
            try
            {
                // The authenticated URL is requested first; any exception while fetching or
                // opening it goes to the catch, which opens the public page for the same challenge
                // id.
                Uri url = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.ChallengeDetail, data.Id);
                if (this == null)
                {
                    return;
                }
                UIUtils.OpenUrl(url);
            }
            catch
            {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(RidersPortalAuthUrl.ChallengeDetail.ToPublic(), data.Id));
            }
        }
        
        private void ShowLeaveDialog()
        {
            // Cancel is the default-style button with no action; only the danger-style leave
            // button runs UnregisterChallenge.
            SimpleUitkDialog dialog = new SimpleUitkDialog(
                I18n.Get("ChallengeLeaveDialogTitle"), 
                I18n.Get("ChallengeLeaveDialogText"),
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Default, I18n.Get("ChallengeLeaveDialogCancel")),
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Danger, I18n.Get("ChallengeDetailButtonsLeaveChallengeButton"), UnregisterChallenge));

            Screens.ShowUitkDialog(dialog, false);
        }

        private void UnregisterChallenge()
        {
            if (data == null)
            {
                Log.Error($"No challenge data!");
                return;
            }

            UIController.Instance.AppCommandDispatcher.Dispatch(new UnregisterChallengeCommand(data.Id));
        }
    }
}
