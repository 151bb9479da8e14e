using System;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Tutorial.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Training.Command;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Tutorial
{
    /// <summary>
    /// Controller for the screen introducing the user to Sydenor before they experience their first "tutorial ride".
    /// </summary>
    public class WelcomeToSydenorScreenController : AppScreenController
    {
        /// <summary>
        /// The screen instance managed by this controller.
        /// </summary>
        private WelcomeToSydenorScreen screen = null!;

        /// <summary>
        /// Interface for managing user avatar info.
        /// </summary>
        private IAvatarInfoManager avatarInfoManager = null!;

        /// <summary>
        /// Interface for managing asset loading.
        /// </summary>
        private IAssetInstanceManager assetInstanceManager = null!;

        /// <summary>
        /// Interface for managing the user's avatar.
        /// </summary>
        private IUserAvatarManager userAvatarManager = null!;

        /// <summary>
        /// Interface for managing user profile.
        /// </summary>
        private IUserProfileManager userProfileManager = null!;

        /// <summary>
        /// Flag to ensure we only load the avatar setup once at a time.
        /// </summary>
        private bool loadingAvatar;

        /// <summary>
        /// Stays 0 unless SetTutorialData runs before the ride starts.
        /// </summary>
        private int routeId;

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<WelcomeToSydenorScreen>();
            avatarInfoManager = Caliburn.Micro.IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = Caliburn.Micro.IoC.Get<IAssetInstanceManager>();
            userAvatarManager = Caliburn.Micro.IoC.Get<IUserAvatarManager>();
            userProfileManager = Caliburn.Micro.IoC.Get<IUserProfileManager>();
        }

        protected override void Start()
        {
            base.Start();

            // Loading begins in Start, so screen.Initialize has already created the views that
            // LoadData fills.
            LoadData().AsyncCall();
        }

        /// <summary>
        /// Returns a promo image URL & title for the given part.
        /// </summary>
        public async Task<(string? promoImageUrl, string title)> GetPartPromoImageUrl(string partId)
        {
            var item = await userAvatarManager.GetAvatarPartItemById(partId);
            // Title is passed on as possibly null when the item is missing. SetPart accepts null
            // for both values.
            return (item?.PromoImageUrl, item?.Title!);
        }

        public void StartTutorialRide()
        {
            // The screen closes before the tutorial command is dispatched.
            screen.Close();
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTutorialCommand(routeId: routeId));
        }

        /// <summary>
        /// Set the rider type and route used by the tutorial ride started from this screen.
        /// </summary>
        public void SetTutorialData(RideTutorialRiderType riderType, int routeId)
        {
            this.routeId = routeId;
            screen.SetRiderType(riderType);
        }

        private async Task LoadData()
        {
            screen.ToggleLoading(true);

            // The username is read synchronously, while the loader is up, so it is in place when
            // the content is shown.
            LoadCurrentUser();
            await LoadUserAvatarSetup();

            // SetupModel is not awaited inside LoadUserAvatarSetup, so the content can appear
            // before the avatar model finishes setting up.
            screen.ToggleLoading(false);
        }

        private void LoadCurrentUser()
        {
            var user = userProfileManager.GetUser();
            screen.SetUsername(user.Username);
        }

        private async Task LoadUserAvatarSetup()
        {
            // A second call while a load is running returns at once, without waiting for the
            // first.
            if (loadingAvatar)
            {
                return;
            }

            loadingAvatar = true;

            try
            {
                var avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
                // The screen may be closed during the await; nothing is touched after it has been
                // destroyed.
                if (IsDestroyed)
                {
                    return;
                }

                await assetInstanceManager.LoadPrefabsAsync(avatarSetup, true);
                if (IsDestroyed)
                {
                    return;
                }

                screen.SetupModel(avatarSetup).AsyncCall();
            }
            catch (Exception e)
            {
                log.Error(e, "Avatar loading failed: {Message}", e.Message);
                // On failure the loader is hidden so the screen is not left stuck. The content is
                // shown without a model.
                screen.ToggleLoading(false);
            }

            if (IsDestroyed)
            {
                return;
            }

            loadingAvatar = false;
        }
    }
}
