/*
 * Welcome screen for the ride tutorial, showing the rider's name, a rider-type description and a
 * preview of the current avatar with its frame, jersey and helmet. LoadViews starts LoadData,
 * which hides the content behind a spinner until the avatar setup and its prefabs are loaded.
 * SetTutorialData fills the description and stores the route id, which StartTutorialRide passes
 * into the dispatched tutorial command after closing the screen. Keyboard navigation between the
 * close and start buttons is only linked while the content is displayed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Tutorial.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Garage.Avatar;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;
using Sydenor.UI.Training.Command;

namespace Sydenor.UI.UIToolkit.Tutorial
{
    public class WelcomeToSydenorScreen : UitkScreen, IScaling<DashboardScaling>, IScaling
    {
        private IAvatarInfoManager avatarInfoManager;
        private IAssetInstanceManager assetInstanceManager;
        private IUserAvatarManager userAvatarManager;
        private IUserProfileManager userProfileManager;
        /// <summary>
        /// Guards LoadUserAvatarSetup against overlapping runs; it is cleared after the try/catch,
        /// so it is reset whether the load succeeds or throws.
        /// </summary>
        private bool loadingAvatar;

        private Label riderTypeDescriptionLabel = null!;
        private Label frameLabel = null!;
        private Label jerseyLabel = null!;
        private Label helmetLabel = null!;
        private RemoteImage frameIcon = null!;
        private RemoteImage jerseyIcon = null!;
        private RemoteImage helmetIcon = null!;
        private Button startRideButton = null!;
        private Label riderNameLabel = null!;

        private AvatarView avatarView = null!;
        private VisualElement content = null!;
        private LoadingSpinner loadingSpinner = null!;

        private Button closeButton = null!;

        /// <summary>
        /// Stays 0 until SetTutorialData is called, so starting the ride before that dispatches
        /// route id 0.
        /// </summary>
        private int routeId;
        
        #region Scaling

        /// <summary>
        /// Explicit interface member, so the 1600x900 minimum is only visible through IScaling.
        /// </summary>
        Vector2Int? IScaling.MinimumReferenceResolution => new Vector2Int(1600, 900);

        protected override bool ApplySafeRightOffset => true;

        #endregion

        protected override void Awake()
        {
            base.Awake();

            avatarInfoManager = Caliburn.Micro.IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = Caliburn.Micro.IoC.Get<IAssetInstanceManager>();
            userAvatarManager = Caliburn.Micro.IoC.Get<IUserAvatarManager>();
            userProfileManager = Caliburn.Micro.IoC.Get<IUserProfileManager>();
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            riderTypeDescriptionLabel = root.AssertQ<Label>("RiderType");
            frameLabel = root.AssertQ<Label>("FrameLabel");
            jerseyLabel = root.AssertQ<Label>("JerseyLabel");
            helmetLabel = root.AssertQ<Label>("HelmetLabel");
            frameIcon = root.AssertQ<RemoteImage>("FrameIcon");
            jerseyIcon = root.AssertQ<RemoteImage>("JerseyIcon");
            helmetIcon = root.AssertQ<RemoteImage>("HelmetIcon");
            
            startRideButton = root.AssertQ<Button>("StartRide");
            startRideButton.Clicked(StartTutorialRide);
            
            riderNameLabel = root.AssertQ<Label>("RiderName");

            avatarView = new AvatarView(root.AssertQ("AvatarView"));
            content = root.AssertQ("Content");
            
            loadingSpinner = root.AssertQ<LoadingSpinner>("LoadingSpinner");
            closeButton = root.AssertQ<Button>("CloseButton");
            closeButton.Clicked(Close);
            
            // The load is started but not awaited, so LoadViews returns while loading continues.
            LoadData().AsyncCall();
        }

        #region Text, behaviour

        public override void OnEscape()
        {
            base.OnEscape();

            Close();
        }

        public override void Close()
        {
            // The avatar camera is closed before the base close, for every close path, including
            // Escape and the start button.
            avatarView.CloseAvatarCamera();
            
            base.Close();
        }

        #endregion

        #region Loading

        private async Task LoadData()
        {
            ToggleLoading(true);
            
            // The user name is read synchronously before the await, so it is set before the
            // spinner hides.
            LoadCurrentUser();
            await LoadUserAvatarSetup();

            // Runs after the avatar setup completes; the part previews are not awaited, so their
            // icons and titles may fill in after the spinner is gone.
            ToggleLoading(false);
        }

        /// <summary>
        /// The spinner and the content are shown in turn, never together, and ReScan runs after
        /// every switch.
        /// </summary>
        private void ToggleLoading(bool loading)
        {
            loadingSpinner.SetDisplay(loading);
            
            content.SetDisplay(!loading);
            
            ReScan();
        }

        #endregion

        #region User data

        private void LoadCurrentUser()
        {
            var user = userProfileManager.GetUser();
            
            riderNameLabel.text = user.Username;
        }
        
        #endregion

        public void StartTutorialRide()
        {
            // The screen is closed before the command is dispatched; the command gets null and the
            // stored route id.
            Close();
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTutorialCommand(null, routeId));
        }

        private async Task LoadUserAvatarSetup()
        {
            if (loadingAvatar)
            {
                return;
            }

            loadingAvatar = true;

            try
            {
                // The steps are ordered: the setup is fetched, its prefabs are loaded, and only
                // then is it handed to the avatar view.
                var avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
                await assetInstanceManager.LoadPrefabsAsync(avatarSetup, true);
                avatarView.LoadAvatar(avatarSetup);
                
                // The three previews run concurrently and are not awaited, so a slow part item
                // lookup does not delay the rest of the load.
                SetPreviewPart(avatarSetup, "frame", frameIcon, frameLabel).AsyncCall();
                SetPreviewPart(avatarSetup, "jersey", jerseyIcon, jerseyLabel).AsyncCall();
                SetPreviewPart(avatarSetup, "helmet", helmetIcon, helmetLabel).AsyncCall();
            }
            catch (Exception)
            {
                // Any exception hides the spinner and shows the content; LoadData then calls
                // ToggleLoading(false) again.
                ToggleLoading(false);
            }

            loadingAvatar = false;
        }
        
        private async Task SetPreviewPart(UserAvatarSetup setup, string category, RemoteImage icon, Label label)
        {
            // The first part whose Category equals the given string exactly (ordinal,
            // case-sensitive) is used; with no match, both icon and label are hidden.
            var part = setup.Parts.FirstOrDefault(p => p.Category == category);
            if (part is null)
            {
                icon.SetDisplay(false);
                label.SetDisplay(false);
                return;
            }

            icon.SetDisplay(true);
            label.SetDisplay(true);
            
            (string image, string title) = await GetPartPromoImageUrl(part.Id);

            // The title is shown in upper case, using the current culture's casing.
            label.text = title.ToUpper();
            icon.Url = image;
        }
        
        private async Task<(string image, string title)> GetPartPromoImageUrl(string partId)
        {
            var partItem = await userAvatarManager.GetAvatarPartItemById(partId);

            // If no item is found, the null-conditional reads return (null, null).
            return (partItem?.PromoImageUrl, partItem?.Title);
        }

        public void SetTutorialData(RideTutorialRiderType riderType, int routeId)
        {
            this.routeId = routeId;
            // Despite its name, this holds the translated text from I18n.Get; Default and any
            // rider type not listed in the switch leave the label empty.
            var riderDescriptionKey = string.Empty;

            switch (riderType)
            {
                case RideTutorialRiderType.Default:
                    riderDescriptionKey = string.Empty;
                    break;
                
                case RideTutorialRiderType.Adventure:
                    riderDescriptionKey = I18n.Get("RiderTypeAdventureDescription");
                    break;
                
                case RideTutorialRiderType.Training:
                    riderDescriptionKey = I18n.Get("RiderTypeTrainingDescription");
                    break;
                
                case RideTutorialRiderType.Social:
                    riderDescriptionKey = I18n.Get("RiderTypeSocialDescription");
                    break;
                
                case RideTutorialRiderType.Triathlon:
                    riderDescriptionKey = I18n.Get("RiderTypeTriathlonDescription");
                    break;
            }

            riderTypeDescriptionLabel.text = riderDescriptionKey;
        }

        
        #region Navigation

        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            base.SetUpNavigation(navigation);

            // Set before the display check, so the close button is the default even while loading.
            navigation.Default = closeButton;

            // While content is hidden for loading, only the default is set and the buttons are not
            // linked.
            if (content.GetDisplay())
            {
                closeButton.Navigation(navigation)
                    .Down(startRideButton)
                    .Left(startRideButton);

                startRideButton.Navigation(navigation)
                    .Up(closeButton)
                    .Right(closeButton);
            }
        }
        
        #endregion
    }
}
