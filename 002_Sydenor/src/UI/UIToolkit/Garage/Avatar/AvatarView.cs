/*
 * Drives the garage avatar preview. It resolves a setup, loads its part prefabs through the asset
 * instance manager and renders the rider into the "Avatar" element through the shared
 * RenderedRiderModelView. It then forwards color, part and focus changes to that view and to an
 * optional part-details panel. The flags isLoadingAvatar and isAvatarLoaded gate the color and
 * part edits, and LoadingAvatar/AvatarLoaded bracket each load so callers can show progress.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.UI.Common.Models;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UserProfile.AvatarSetup;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Avatar
{
    public class AvatarView : UitkTemplateScript, IHandle<UserAvatarSetupChangedMessage>
    {
        private readonly IAvatarInfoManager avatarInfoManager;
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly RenderedRiderModelView renderedRiderModelView;
        private readonly PartDetails partDetails = null;
        private readonly VisualElement avatarContainer;

        private UserAvatarSetup avatarSetup;

        public Action LoadingAvatar;
        public Action AvatarLoaded;
        public Action IsFavouriteChanged;
        public Action<AvatarPartItem> EquipPart;
        public Action<AvatarPartItem> BuyPart;

        /// <summary>
        /// True only while LoadAvatar runs; it blocks a second concurrent load and makes SetColor
        /// skip.
        /// </summary>
        private bool isLoadingAvatar = false;
        /// <summary>
        /// Set from the prefab load result and cleared on any load error; during a reload it keeps
        /// the previous value until the new prefab result replaces it.
        /// </summary>
        private bool isAvatarLoaded = false;

        public AvatarView(VisualElement root) : base(root)
        {
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            renderedRiderModelView = RenderedRiderModelView.SharedInstance;

            // Part details are optional, so their callbacks are wired only when the template
            // contains that element.
            if (root.Q("PartDetails") is not null)
            {
                partDetails = new PartDetails(root.Q<VisualElement>("PartDetails"));
                partDetails.EquipPart = p => EquipPart(p);
                partDetails.BuyPart = p => BuyPart?.Invoke(p);
                partDetails.IsFavouriteChanged = () => IsFavouriteChanged?.Invoke();
            }

            avatarContainer = root.Q<VisualElement>("Avatar");
        }

        /// <summary>
        /// Fire-and-forget: callers cannot await it, and a call made while another load is running
        /// returns at once and is dropped, not queued.
        /// </summary>
        public async void LoadAvatar(UserAvatarSetup setup)
        {
            // Prevent multiple simultaneous loads
            if (isLoadingAvatar)
            {
                return;
            }

            LoadingAvatar?.Invoke();

            try
            {
                isLoadingAvatar = true;
                // A null setup falls back to the current user's saved setup fetched from the
                // avatar info manager.
                avatarSetup = setup ?? await avatarInfoManager.GetCurrentUserAvatarSetupAsync();

                // The view may be detached after each await; returning here still runs the finally
                // block, so AvatarLoaded is raised anyway.
                if (IsDetached) return;

                var prefabLoaded = await assetInstanceManager.LoadPrefabsAsync(avatarSetup);
                isAvatarLoaded = prefabLoaded;

                if (IsDetached) return;

                if (!isAvatarLoaded)
                {
                    throw new Exception("Unable to load avatar parts prefabs.");
                }

                renderedRiderModelView.AutoResize();
                renderedRiderModelView.SetRenderTargetToVisualElement(avatarContainer);
                await renderedRiderModelView.Setup(avatarSetup);
            }
            catch (Exception ex)
            {
                Log.Error("Error loading avatar: " + ex.Message);
                isAvatarLoaded = false;
            }
            finally
            {
                isLoadingAvatar = false;
                // Raised on success, failure and early detach alike, so each LoadingAvatar raised
                // by this method is paired with an AvatarLoaded.
                AvatarLoaded?.Invoke();
            }
        }

        protected override void Update()
        {
            base.Update();
            // Size and render target are reapplied on every update, not only after a load.
            if (renderedRiderModelView != null)
            {
                renderedRiderModelView.AutoResize();
                renderedRiderModelView.SetRenderTargetToVisualElement(avatarContainer);
            }
        }

        public void SetColor(string partCategoryId, Color color)
        {
            // Edits are ignored during a load or after a failed one; if loaded but the renderer is
            // not initialized, the part-details color is still updated below.
            if (isLoadingAvatar || !isAvatarLoaded)
            {
                Log.Debug("Skipping SetColor: avatar is loading or not loaded");
                return;
            }

            if (renderedRiderModelView != null && renderedRiderModelView.Initialized)
            {
                renderedRiderModelView.SetPartColor(partCategoryId, color);
            }
            else
            {
                Log.Warn("Cannot set color: avatar not initialized. Category: {category}", partCategoryId);
            }
        
            partDetails?.ColorChanged(color);
        }

        public void SetBodyColoredPartsColor(Color color)
        {
            if (isAvatarLoaded)
            {
                renderedRiderModelView.SetBodyColoredPartsColor(color);
            }
        }

        public void FocusPart(AvatarPartItem part)
        {
            if (renderedRiderModelView != null)
            {
                renderedRiderModelView.StopAtPoseAndZoom(part.Category);
            }

            if (partDetails != null)
            {
                partDetails.Set(part, avatarSetup).AsyncCall(nameof(FocusPart));
                ShowPartDetails(true);
            }
        }

        public async Task ChangePart(AvatarPartItem part)
        {
            if (!isAvatarLoaded) return;

            LoadingAvatar?.Invoke();

            // Reuses the color saved for this exact category and id, otherwise the part's first
            // available color, with magenta when a lookup yields nothing; e.g. a saved part with a
            // null color renders magenta.
            var myPart = avatarSetup.Parts.FirstOrDefault(p => p.Category == part.Category && p.Id == part.Id);
            var color = myPart != null ? (myPart.Color?.ToUnityColor() ?? Color.magenta) : (part.AvailableColors.Colors.FirstOrDefault()?.ToUnityColor() ?? Color.magenta);

            await renderedRiderModelView.SetupPart(part.Category, string.Empty, part.Id, color);

            if (IsDetached) return;

            if (partDetails != null)
            {
                partDetails.Set(part, avatarSetup).AsyncCall(nameof(ChangePart));
                ShowPartDetails(true);
            }

            AvatarLoaded?.Invoke();
        }

        public void ShowPartDetails(bool show)
        {
            partDetails?.SetDisplay(show);
        }

        public void ResetAvatarCamera()
        {
            renderedRiderModelView.ResetCamera();
        }

        public void CloseAvatarCamera()
        {
            RenderedRiderModelView.DestroySharedInstanceImmediate();
        }

        /// <summary>
        /// Only Done with a new setup or Failed with an initial setup reloads, reverting the
        /// preview on a failed save; a message arriving during a running load is dropped by
        /// LoadAvatar's guard.
        /// </summary>
        void IHandle<UserAvatarSetupChangedMessage>.Handle(UserAvatarSetupChangedMessage message)
        {
            if (message.SavingStatus == UserAvatarSetupChangedMessage.Status.Done && message.NewAvatarSetup is not null)
            {
                LoadAvatar(message.NewAvatarSetup);
            }

            if (message.SavingStatus == UserAvatarSetupChangedMessage.Status.Failed && message.InitialAvatarSetup is not null)
            {
                LoadAvatar(message.InitialAvatarSetup);
            }
        }
    }
}
