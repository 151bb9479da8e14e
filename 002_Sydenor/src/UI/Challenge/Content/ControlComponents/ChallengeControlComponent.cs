/*
 * Connects a challenge's buttons to app actions. The view model is stored through SetChallenge.
 * Joining, leaving and riding the next segment are dispatched as commands, while MoreInfo opens
 * the challenge's web page. The URL provider and profile manager come from the IoC container in
 * Awake, so MoreInfo and UnitSystem rely on Awake having run. Joining, leaving and riding throw
 * when no challenge has been set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Http.UrlProvider;
using RidersPortal = Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Challenge.Command;
using Sydenor.UI.Challenge.Common;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Challenge.Content.ControlComponents
{
    public class ChallengeControlComponent : MonoBehaviourWithLog
    {
        ChallengeButtonsViewModel    challenge;
        SydenorUrlProvider             urlProvider;
        IUserProfileManager          userProfileManager;
        /// <summary>
        /// Falls back to the enum's default when there is no profile manager or no user.
        /// </summary>
        public UnitSystem UnitSystem => userProfileManager?.GetUser()?.UnitSystem ?? default;

        public void SetChallenge(ChallengeButtonsViewModel data)
        {
            challenge = data;
        }
        public bool IsJoined => challenge.IsSigned;
        public bool CanRideNext
        {
            get
            {
                // Both ends of the challenge window are inclusive. Outside it, or when not joined,
                // the result is false even if unfinished segments remain.
                if (IsJoined && DateTimeUtils.Now >= challenge.StartDateTime && DateTimeUtils.Now <= challenge.EndDateTime)
                {
                    // Only Route and Workout segments count here; segments of other types are
                    // never offered as the next ride.
                    return challenge.ChallengeSegments.Any(x => !x.Finished && (x.SegmentType == ChallengeSegmentType.Route || x.SegmentType == ChallengeSegmentType.Workout));
                }

                return false;
            }
        }
        public bool IsCompleted => challenge.IsCompleted;
        public void Awake()
        {
            urlProvider        = Caliburn.Micro.IoC.Get<SydenorUrlProvider>();
            userProfileManager = Caliburn.Micro.IoC.Get<IUserProfileManager>();
        }
        public void JoinChallenge()
        {
            if (challenge == null)
            {
                throw new NullReferenceException("No challenge data!");
            }
            UIController.Instance.AppCommandDispatcher.Dispatch(new RegisterForChallengeCommand(challenge.Id));
        }
        public void UnregisterChallenge()
        {
            if (challenge == null)
            {
                throw new NullReferenceException("No challenge data!");
            }
            UIController.Instance.AppCommandDispatcher.Dispatch(new UnregisterChallengeCommand(challenge.Id));
        }
        public void RideNext()
        {
            if (challenge == null)
            {
                throw new NullReferenceException("No challenge data!");
            }
            // Uses the same filter as CanRideNext. First throws when no segment matches, so
            // callers should check CanRideNext first. Because the filter admits only Route and
            // Workout, the else branch always handles a Workout.
            var challengeSegment = challenge.ChallengeSegments.First(x => !x.Finished && (x.SegmentType == ChallengeSegmentType.Route || x.SegmentType == ChallengeSegmentType.Workout));
            if (challengeSegment.SegmentType == ChallengeSegmentType.Route)
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(TrainingPrepareSettingsData.CreateRide(challengeSegment.RouteId)));
            }
            else
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(TrainingPrepareSettingsData.CreateWorkout(challengeSegment.WorkoutId)));
            }
        }
        public async Task MoreInfo()
        {
            if (challenge == null)
            {
                // Unlike the other actions, this logs a warning and returns rather than throwing.
                log.Warn("Unexpected error: No challenge data !");
                return;
            }
            try
            {
                var url = await urlProvider.GetAuthUrl(RidersPortal.RidersPortalAuthUrl.ChallengeDetail, challenge.Id);
                
                // The component can be destroyed while the URL is awaited. Unity's overloaded
                // equality makes a destroyed object compare equal to null, so this stops the page
                // from opening afterwards.
                if (this == null)
                {
                    return;
                }

                UIUtils.OpenUrl(url);
            }
            catch 
            {
                 // If fetching the authenticated URL fails for any reason, the public page for the
                 // same challenge is opened instead.
                 UIUtils.OpenUrl(urlProvider.GetPublicUrl(RidersPortal.RidersPortalAuthUrl.ChallengeDetail.ToPublic(), challenge.Id));
            }
        }
    }
}
