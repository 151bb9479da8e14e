using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.LongTermChallenge.Content
{
    /// <summary>
    /// Loads the route of the stage selected on the challenge map into the map's route preview.
    /// </summary>
    public class LongTermChallengeMapControlComponent : MonoBehaviourWithLog
    {
        private IRouteManager routeManager;
        private IUserProfileManager userProfileManager;
        private LongTermChallengeDetailMapView view;
        private string selectedStageId;

        public UnitSystem UnitSystem => userProfileManager?.GetUser()?.UnitSystem ?? default;

        public void Awake()
        {
            routeManager = IoC.Get<IRouteManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            view = GetComponent<LongTermChallengeDetailMapView>();
        }

        /// <summary>
        /// The placeholder shows while the route loads; a route that arrives after another stage
        /// was selected, or none at all, leaves the placeholder.
        /// </summary>
        public async Task SelectedStageChanged(LongTermChallengeStageData stage, bool userSelected)
        {
            selectedStageId = stage.Id;
            view.ShowRoutePlaceholder(true);
            var route = await routeManager.GetRouteOverviewAsync(stage.TaskId);
            if (this == null || route == null || selectedStageId != stage.Id)
            {
                return;
            }
            view.SetRoutePreview(route);
        }
    }
}
