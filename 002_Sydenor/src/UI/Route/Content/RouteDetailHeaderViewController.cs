/*
 * Shows a user-generated-content warning dialog when a route header gets data for a new route.
 * SetData filters out repeats by route id and passes non-null models to TryShowUGCWarning. That
 * method skips official content, a remote setting that turns the warning off, and routes made by
 * the current user. Awake must run first because it resolves the two managers the check reads.
 */
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.Rating;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Route.Content
{
    public class RouteDetailHeaderViewController : ViewController
    {
        /// <summary>
        /// Starts at -1, so the first model whose id is not -1 counts as a new route.
        /// </summary>
        private int routeId = -1;

        private IUserSettingsManager userSettingsManager;
        private IUserProfileManager userProfileManager;

        protected override void Awake()
        {
            base.Awake();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
        }
        
        public void SetData(RouteHeaderViewModel data)
        {
            // A null model maps to -1, the same value as no route, and is never passed on to the
            // warning.
            var id = data?.RouteId ?? -1;
            // A repeat call for the same id returns here, so binding the same route again does not
            // show another warning dialog.
            if (routeId == id)
                return;
            routeId = id;
            if (data == null)
                return;
            
            TryShowUGCWarning(data);
        }
        
        private void TryShowUGCWarning(RouteHeaderViewModel data)
        {
            if (data.IsOfficialContent)
                return;
            if (!userSettingsManager.GetRemoteSettings().ShowUserGeneratedContentWarning)
                return;
            if (data.CreatedBy.FirebaseUid == userProfileManager.GetUser().FirebaseUid)
                return;
            
            var dialog = UIRect.Create<UserGeneratedContentWarningDialog>();
            UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog));
        }
    }
}
