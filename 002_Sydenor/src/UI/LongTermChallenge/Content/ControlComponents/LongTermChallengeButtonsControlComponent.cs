using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.LongTermChallenge;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Challenge.Command;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.LongTermChallenge.Content
{
    /// <summary>
    /// Join and Ride Now for the long-term challenge detail page; SetChallenge must be called
    /// before either.
    /// </summary>
    public class LongTermChallengeButtonsControlComponent : MonoBehaviourWithLog
    {
        private LongTermChallengeData challenge;
        private IRouteManager routeManager;
        private LongTermChallengeManager longTermChallengeManager;

        public void Awake()
        {
            routeManager = IoC.Get<IRouteManager>();
            longTermChallengeManager = IoC.Get<LongTermChallengeManager>();
        }

        public void SetChallenge(LongTermChallengeData data) => challenge = data;

        /// <summary>
        /// Joins through the same registration command as other challenges, then drops the cached
        /// challenge so the page reloads with the user's new state.
        /// </summary>
        public async Task RegisterToChallengeAsync()
        {
            if (challenge == null)
            {
                log.Warn("No long-term challenge data!");
                return;
            }
            UIController.Instance.AppCommandDispatcher.Dispatch(new RegisterForChallengeCommand(challenge.Id));
            await longTermChallengeManager.RefreshAsync();
        }

        /// <summary>
        /// Rides the route of the last unlocked stage as a stage of the challenge.
        /// </summary>
        public void StartCurrentStage()
        {
            var stage = challenge?.GetCurrentStage();
            if (stage == null)
            {
                log.Warn("No current long-term challenge stage!");
                return;
            }
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(
                TrainingPrepareSettingsData.CreateRide(stage.TaskId, asLongTermChallengeStage: true)));
        }

        public Task<RouteOverview> GetRouteOverview(int routeId) => routeManager.GetRouteOverviewAsync(routeId);
    }
}
