/*
 * Shows the user's avatar presets for their current gender as tiles, previews the selected one on
 * a shared rendered rider, and lets the user equip it as a new custom preset. LoadViews binds the
 * elements and starts SetupPresets, which loads the current setup and presets, builds one tile per
 * preset and selects the first. Tile clicks go through SelectTile to SetPresetView, which only
 * changes the preview. The equip button runs EquipPresetAsync, which creates a custom preset,
 * saves it as the current setup through SaveUserAvatarPresetAsync, and then moves to the avatar
 * presets screen. idToPreset, currentSetup and currentlySelectedPresetId hold the state these
 * steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Garage.Common;
using Sydenor.UI.UIToolkit.Garage.Menu;
using Sydenor.UI.UIToolkit.Garage.Tiles;
using Sydenor.UI.UserProfile.AvatarSetup;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage
{
    public class SydenorPresetsScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Maps each preset id to its data and the tile built for it. It is filled once in
        /// SetupPresets, where Add throws if two presets in the gendered list share an id.
        /// </summary>
        private readonly
            Dictionary<string, (AvatarPresetData Preset, SydenorPresetTile PresetTile)> idToPreset =
                new();

        [SerializeField] private VisualTreeAsset presetTileTemplate = null!;

        private MenuButton backButton = null!;
        private VisualElement loadingSpinner = null!;
        private VisualElement contentContainer = null!;

        private VisualElement presetTilesContainer = null!;
        private VisualElement avatarContainer = null!;
        private Button customPresetsButton = null!;

        private GarageSectionButtons garageSectionButtons = null!;

        private Button equipButton = null!;
        private Label presetTitle = null!;
        private Label presetDescription = null!;

        private IAvatarInfoManager avatarInfoManager = null!;
        private IUserAvatarManager userAvatarManager = null!;

        private RenderedRiderModelView renderRider = null!;
        /// <summary>
        /// The user's avatar setup as loaded in SetupPresets. Both the preview and the equip step
        /// build on it, and nothing in this class replaces it afterwards.
        /// </summary>
        private UserAvatarSetup currentSetup = null!;
        /// <summary>
        /// Id of the tile shown as selected. SelectTile clears the tile this names before marking a
        /// new one, and the equip button acts on it.
        /// </summary>
        private string currentlySelectedPresetId = string.Empty;

        protected override void Awake()
        {
            base.Awake();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            userAvatarManager = IoC.Get<IUserAvatarManager>();
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            backButton = root.AssertQ<MenuButton>("BackButton");
            backButton.Set(null, "Images/Design3/Garage/Icons/icon-back",
                MenuView.ButtonLayout.Default);
            backButton.RegisterCallback<ClickEvent>(_ => { Close(); });
            backButton.RegisterCallback<NavigationSubmitEvent>(_ => { Close(); });

            loadingSpinner = root.AssertQ("LoadingSpinner");
            contentContainer = root.AssertQ("ContentContainer");

            presetTilesContainer = root.AssertQ("PresetTilesContainer");
            avatarContainer = root.AssertQ("AvatarContainer");
            customPresetsButton = root.AssertQ<Button>("CustomPresetsButton");

            garageSectionButtons =
                new GarageSectionButtons(root.AssertQ("GarageSectionButtons"),
                    GarageSectionButtonType.Presets);

            equipButton = root.AssertQ<Button>("EquipButton");
            presetTitle = root.AssertQ<Label>("PresetTitle");
            presetDescription = root.AssertQ<Label>("PresetDescription");

            // Close destroys this shared instance before the screen itself closes.
            renderRider = RenderedRiderModelView.SharedInstance;
            customPresetsButton.Clicked(ShowCustomPresetsScreen);
            garageSectionButtons.MyGearClicked += ShowGarageScreen;
            // The id is read when the button is clicked, so it is whichever preset was selected
            // last.
            equipButton.Clicked(() => { EquipPresetAsync(currentlySelectedPresetId).AsyncCall(); });

            // The spinner stays up until SetupPresets finishes and hides it. If setup fails it
            // is hidden as well.
            ToggleLoading(true);
            try
            {
                // SetupPresets is async and not awaited, so this catch only sees exceptions thrown
                // before its first await. Later failures are logged by AsyncCall.
                SetupPresets().AsyncCall(_ => ToggleLoading(false));
            }
            catch (Exception e)
            {
                Log.Error(e, "Error loading presets, cause; {Message}", e.Message);
                throw;
            }
        }

        private void ShowCustomPresetsScreen()
        {
            Close();
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.AvatarPresets));
        }

        private void ShowGarageScreen()
        {
            Close();
            Screens.NavigateTo(new GarageScreenAddress(default, true));
        }

        public override void OnEscape() => Close();

        public override void Close()
        {
            // The shared rider view is torn down on every way out of this screen, since the
            // navigation methods and OnEscape all go through Close.
            RenderedRiderModelView.DestroySharedInstanceImmediate();
            base.Close();
        }

        private async Task SetupPresets()
        {
            currentSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
            // The rider first shows the user's current setup, before any preset is previewed.
            await renderRider.Setup(currentSetup);

            List<AvatarPresetData> allPresets = await userAvatarManager.GetUserAvatarPresets();
            AvatarGenderItem currentGender = await userAvatarManager.GetUserAvatarGenderAsync();
            // Only presets whose Gender equals the user's gender code are offered.
            List<AvatarPresetData> allGenderedPresets =
                allPresets.Where(p => p.Gender.Equals(currentGender.Code)).ToList();
            // The preset the user currently wears is the one passed to be moved. Whatever ends up
            // at index 0 is selected and previewed below.
            allGenderedPresets.MoveToFront(p => p.Id.Equals(currentSetup.PresetId));

            foreach (AvatarPresetData presetData in allGenderedPresets)
            {
                TemplateContainer newTile = presetTileTemplate.Instantiate();
                presetTilesContainer.Add(newTile);
                SydenorPresetTile presetTile = new(newTile);
                presetTile.Set(presetData.Title, presetData.IconUrl);
                presetTile.ToggleSelected(false);
                // Each loop pass has its own presetData, so every tile selects its own preset id.
                presetTile.TileClicked += t => SelectTile(presetData.Id);
                idToPreset.Add(presetData.Id, (presetData, presetTile));
            }

            renderRider.AutoResize();
            // The rider is drawn into the avatar container once the tiles exist, before the first
            // preview is set.
            renderRider.SetRenderTargetToVisualElement(avatarContainer);
            // Assumes at least one preset for this gender. With an empty list, indexing [0] throws
            // and the failure ends the loading.
            await SetPresetView(allGenderedPresets[0]);
            // Marks the first preset's tile as selected, so that the equip button and SelectTile
            // both start from it.
            if (idToPreset.TryGetValue(allGenderedPresets[0].Id, out var presetTileAndTile))
            {
                presetTileAndTile.PresetTile.ToggleSelected(true);
                currentlySelectedPresetId = allGenderedPresets[0].Id;
            }

            ToggleLoading(false);
            ReScan();
        }

        /// <summary>
        /// The spinner and the content are never shown together.
        /// </summary>
        private void ToggleLoading(bool isLoading)
        {
            loadingSpinner.SetDisplay(isLoading);
            contentContainer.SetDisplay(!isLoading);
        }

        private void SelectTile(string id)
        {
            // Deselecting the previous tile first keeps a single tile marked as selected.
            if (idToPreset.TryGetValue(currentlySelectedPresetId, out var currentlySelectedTile))
                currentlySelectedTile.PresetTile.ToggleSelected(false);

            if (idToPreset.TryGetValue(id, out var presetTile))
            {
                presetTile.PresetTile.ToggleSelected(true);
                currentlySelectedPresetId = id;
                // This call is not awaited, so the click handler returns at once while the rider
                // is rebuilt with the preset's parts.
                SetPresetView(presetTile.Preset).AsyncCall();
            }
        }

        private async Task EquipPresetAsync(string id)
        {
            // An id with no tile returns without showing the spinner.
            if (!idToPreset.TryGetValue(id, out var presetTile))
            {
                return;
            }

            ToggleLoading(true);
            try
            {
                AvatarPresetData presetData = presetTile.Preset;
                // The equipped setup is the current setup with the preset's parts swapped in, the
                // same way the preview builds it.
                UserAvatarSetup newSetup = new UserAvatarSetupBuilder(currentSetup)
                    .WithChangedEquipmentParts(presetData.Parts)
                    .Build();

                AvatarGaragePresetData garagePresetData = newSetup.ToAvatarGaragePresetData();
                // The copy is titled from the localized GaragePresetCopyName string, with the
                // preset's title as its argument.
                garagePresetData.Title = I18n.Get("GaragePresetCopyName", presetData.Title);

                // The backend creates the custom preset and returns its id, which the saved setup
                // then references.
                garagePresetData.Id =
                    await avatarInfoManager.CreateCustomUserAvatarPreset(garagePresetData.Title,
                        garagePresetData.Parts, garagePresetData.OriginalPresetId);
                // SaveUserAvatarPresetAsync reports its own failures as a Failed message instead
                // of throwing. Once the preset has been created, the screen closes and navigates
                // either way.
                await SaveUserAvatarPresetAsync(garagePresetData);
                Close();
                Screens.NavigateTo(new BasicScreenAddress(ScreenType.AvatarPresets));
            }
            catch (Exception e)
            {
                // Any failure before the save, including creating the preset, leaves the user on
                // this screen with the content visible again.
                Log.Warn(e, "Error equipping preset, cause: {Message}", e.Message);
                ToggleLoading(false);
            }
        }

        private async Task SaveUserAvatarPresetAsync(AvatarGaragePresetData garagePresetData)
        {
            // The snapshot is taken before the change, so every message carries the setup as it
            // was.
            UserAvatarSetup initialSetup = currentSetup.DeepCopy();
            // The setup that is sent holds only the new preset id and a copy of its parts list.
            UserAvatarSetup newSetup = new()
            {
                PresetId = garagePresetData.Id,
                Parts = new List<AvatarPart>(garagePresetData.Parts),
            };

            UserAvatarSetupChangedMessage message = new(newSetup, initialSetup,
                UserAvatarSetupChangedMessage.Status.Started);

            // Started is published before the backend call. It is followed by Done with the setup
            // the backend returns, or by Failed with the setup that was sent.
            messenger.PublishOnUIThread(message);
            try
            {
                newSetup = await avatarInfoManager
                    .SetCurrentAvatarSetupAsync(newSetup);

                message = new UserAvatarSetupChangedMessage(newSetup, initialSetup,
                    UserAvatarSetupChangedMessage.Status.Done);
                messenger.PublishOnUIThread(message);
            }
            catch (Exception)
            {
                message = new UserAvatarSetupChangedMessage(newSetup, initialSetup,
                    UserAvatarSetupChangedMessage.Status.Failed);
                messenger.PublishOnUIThread(message);
            }
        }

        private async Task SetPresetView(AvatarPresetData presetData)
        {
            // Only the title, the description and the rendered rider change here. currentSetup and
            // the backend are left as they are.
            presetTitle.text = presetData.Title.ToUpper();
            presetDescription.text = presetData.Description;
            UserAvatarSetup newSetup =
                new UserAvatarSetupBuilder(currentSetup)
                    .WithChangedEquipmentParts(presetData.Parts)
                    .Build();
            await renderRider.Setup(newSetup);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // The back button is the default focus.
            navigationToSet.Default = backButton;
            // Every focusable element under root gets the same four-direction navigation setup
            // relative to root.
            foreach (VisualElement nav in root.Query<VisualElement>().Where(x => x.focusable).ToList())
            {
                nav.Navigation(navigation)
                    .Left(root, default)
                    .Right(root, default)
                    .Up(root, default)
                    .Down(root, default);
            }
        }
    }
}
