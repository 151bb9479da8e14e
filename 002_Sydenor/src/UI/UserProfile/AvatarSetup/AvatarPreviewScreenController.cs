/*
 * Loads the data the preview screen needs and passes it to the screen's SetupModel. Its services
 * are resolved from the Caliburn.Micro IoC container in Awake. LoadWithPreviewPartIds resolves ids
 * to parts one at a time and then hands them to LoadWithPreviewParts. That method fetches the
 * user's avatar setup, loads its prefabs and forwards both to the screen. A loadingAvatar flag
 * drops calls made while a load is running.
 */
using System.Collections.Generic;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarPreviewScreenController : AppScreenController
    {
        private AvatarPreviewScreen screen;

        private IAvatarInfoManager avatarInfoManager;
        private IAssetInstanceManager assetInstanceManager;
        private IUserAvatarManager userAvatarManager;

        private bool loadingAvatar;
        private bool avatarLoaded;

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<AvatarPreviewScreen>();

            avatarInfoManager = Caliburn.Micro.IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = Caliburn.Micro.IoC.Get<IAssetInstanceManager>();
            userAvatarManager = Caliburn.Micro.IoC.Get<IUserAvatarManager>();
        }

        /// <summary>
        /// Parts are fetched sequentially in partIds order, so the first id becomes the part whose
        /// details and ranks the screen shows.
        /// </summary>
        public async void LoadWithPreviewPartIds(List<string> partIds)
        {
            var parts = new List<AvatarPartItem>();
            foreach (var partId in partIds)
            {
                var part = await GetPartById(partId);
                if (IsDestroyed) return;

                parts.Add(part);
            }

            LoadWithPreviewParts(parts);
        }

        public async System.Threading.Tasks.Task<AvatarPartItem> GetPartById(string partId)
        {
            return await userAvatarManager.GetAvatarPartItemById(partId);
        }

        /// <summary>
        /// Overlapping calls return immediately. The flag is cleared at the end only when the
        /// controller still exists; the early return inside try also leaves it set on a destroyed
        /// controller.
        /// </summary>
        public async void LoadWithPreviewParts(List<AvatarPartItem> previewParts)
        {
            if (loadingAvatar) return;

            try
            {
                loadingAvatar = true;

                var avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();

                // The boolean load result is turned into an exception so a partial load is handled
                // by the same logging path as thrown errors.
                var loadResult = await assetInstanceManager.LoadPrefabsAsync(avatarSetup, true);
                avatarLoaded = loadResult;
                if (!avatarLoaded)
                {
                    throw new System.Exception("Unable to load all parts");
                }

                if (IsDestroyed) return;

                // SetupModel is not awaited, so loadingAvatar is cleared before the screen has
                // finished fitting parts.
                screen.SetupModel(avatarSetup, previewParts);
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Avatar loading failed: {Message}", ex.Message);
                avatarLoaded = false;
            }

            if (IsDestroyed) return;

            loadingAvatar = false;
        }
    }
}
