/*
 * Shows the user's avatar presets for their current gender in a horizontal list, with a rendered
 * thumbnail for each, and lets the user apply, edit or create a preset. LoadViews wires the
 * buttons and starts InitScrollView without awaiting it. InitScrollView loads the current setup,
 * prepares the shared rider renderer, builds the preset list and hands it to the scroll view with
 * LoadPresetData as the thumbnail loader. Selecting a preset saves it as the current avatar and
 * publishes progress messages; editing or creating closes the screen and opens the garage. Every
 * async path checks isScreenClosed after its awaits, and Close also cancels renderer setups
 * through closeCancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Garage.Common;
using Sydenor.UI.UIToolkit.Garage.Menu;
using Sydenor.UI.UserProfile.AvatarSetup;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage
{
    public class AvatarPresetSetupScreen : UitkScreen, IScaling<DashboardScaling>
    {
        [SerializeField] private VisualTreeAsset presetTemplate;

        private MenuButton backButton;
        private GarageSectionButtons garageSectionButtons;
        private ScrollView list;
        private VisualElement createPreset;
        private VisualElement editAvatar;
        private Button sydenorPresetsButton;

        /// <summary>
        /// Indexes passed back by the scroll view to SetUserAvatarPreset, EditUserAvatarPreset and
        /// LoadPresetData refer to positions in this list, in the order InitScrollView leaves it.
        /// </summary>
        private readonly List<AvatarGaragePresetData> genderFilteredPresets = new();
        /// <summary>
        /// Thumbnails are all drawn by the one shared renderRider, so two overlapping renders could
        /// swap its setup before a snapshot is taken.
        /// </summary>
        private readonly SemaphoreSlim loadPresetSemaphore = new(1, 1); // Semaphore for preset loading synchronization (allow only one task)
        private readonly AvatarPresetSetupScrollView avatarSetupScrollView = new();

        private IAvatarInfoManager avatarInfoManager;
        private IUserAvatarManager userAvatarManager;
        private IAssetInstanceManager assetInstanceManager;
        private RenderedRiderModelView renderRider;
        private UserAvatarSetup currentUserSetup;
        private VisualElement loadingSpinner;
        /// <summary>
        /// Set only by Close; async continuations test it after each await and stop, so nothing
        /// touches the renderer or the list after closing.
        /// </summary>
        private bool isScreenClosed;
        /// <summary>
        /// Never reset, so once Close has cancelled it, every later renderer Setup given this token
        /// sees cancellation.
        /// </summary>
        private readonly CancellationTokenSource closeCancellation = new();

        protected override bool ApplySafeLeftOffset => true;

        #region Overrides

        protected override void Awake()
        {
            base.Awake();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            userAvatarManager = IoC.Get<IUserAvatarManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();

            // UserProfile/LoadingScreen scenes are not loaded so we create dispatcher manually
            if (FindFirstObjectByType<UnityMainThreadDispatcher>() == null)
            {
                GameObject loaderObj = new("UnityMainThreadDispatcher");
                // Kept across scene loads so later screens find it; the null check above prevents
                // a second dispatcher from being created.
                DontDestroyOnLoad(loaderObj);
                loaderObj.AddComponent<UnityMainThreadDispatcher>();
            }
        }

        public override void OnEscape()
        {
            Close();
        }

        /// <summary>
        /// The flag is set and pending renderer setups are cancelled first so pending async work
        /// sees it; the shared renderer is destroyed before base.Close, and unused assets are
        /// unloaded last, once nothing holds them.
        /// </summary>
        public override void Close()
        {
            isScreenClosed = true;
            closeCancellation.Cancel();
            RenderedRiderModelView.DestroySharedInstanceImmediate();
            base.Close();
            assetInstanceManager.UnloadUnusedAssets();
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            loadingSpinner = root.AssertQ("LoadingSpinner");

            // Back button
            backButton = root.AssertQ<MenuButton>("BackButton");
            backButton.Set(null, "Images/Design3/Garage/Icons/icon-back", MenuView.ButtonLayout.Default);
            // Mouse clicks and navigation submit both close the screen, so the button works with a
            // pointer or a controller.
            backButton.RegisterCallback<ClickEvent>(_ => Close());
            backButton.RegisterCallback<NavigationSubmitEvent>(_ => Close());
            
            garageSectionButtons = new GarageSectionButtons(root.AssertQ("GarageSectionButtons"), GarageSectionButtonType.Presets);
            garageSectionButtons.MyGearClicked += ShowGarageScreen;

            // List
            list = root.AssertQ<ScrollView>("List");
            list.mode = ScrollViewMode.Horizontal;
            // Stays hidden until InitScrollView has filled the list and a frame has ended.
            list.style.display = DisplayStyle.None;

            createPreset = root.AssertQ("CreatePreset");
            createPreset.Clicked(ShowCreatePresetDialog);
            editAvatar = root.AssertQ("EditAvatar");
            editAvatar.Clicked(ShowEditAvatarScreen);
            sydenorPresetsButton = root.AssertQ<Button>("SydenorPresetsButton");
            sydenorPresetsButton.Clicked(ShowSydenorPresetsScreen);
            // Runs in the background, so LoadViews returns before any data is loaded; a Close in
            // the meantime is handled by InitScrollView's isScreenClosed checks.
            InitScrollView().AsyncCall();
        }

        private void ShowGarageScreen()
        {
            Close();
            Screens.NavigateTo(new GarageScreenAddress());
        }

        private void ShowEditAvatarScreen()
        {
            Close();
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.GenderSelection));
        }

        private void ShowCreatePresetDialog()
        {
            InputFieldDialog dialog = new(I18n.Get("GarageCreateNewPresetDialogTitle"),
                I18n.Get("GarageCreateNewPresetDialogDescription"),
                I18n.Get("GarageCreateNewPresetDialogConfirmButton").ToUpper(), CreatePreset);
            ShowDialog(dialog, false);
        }

        private void CreatePreset(string name)
        {
            // currentUserSetup is still readable after Close, which does not clear it; if
            // InitScrollView has not finished yet it is null and the new preset starts with no
            // parts.
            Close();
            AvatarGaragePresetData createdPreset = new()
            {
                Title = name,
                Parts = currentUserSetup?.DeepCopy().Parts ?? new List<AvatarPart>()
            };
            Screens.NavigateTo(new GarageScreenAddress(createdPreset));
        }

        private void ShowSydenorPresetsScreen()
        {
            Close();
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.SydenorPresetsScreen));
        }

        private async Task InitScrollView()
        {
            // Works on a copy, so the PresetId change below stays local to this screen.
            currentUserSetup = (await avatarInfoManager.GetCurrentUserAvatarSetupAsync()).DeepCopy();
            if (isScreenClosed)
            {
                return;
            }

            renderRider = RenderedRiderModelView.SharedInstance;
            // Receives the close token so a Close during setup cancels it instead of waiting for
            // it to finish.
            await renderRider.Setup(currentUserSetup, closeCancellation.Token);
            if (isScreenClosed)
            {
                return;
            }
            renderRider.StopAtPose();

            List<AvatarGaragePresetData> createdPresets = await avatarInfoManager.GetCustomUserAvatarPresetsAsync();
            AvatarGenderItem currentGender = await userAvatarManager.GetUserAvatarGenderAsync();

            if (isScreenClosed)
            {
                return;
            }

            genderFilteredPresets.Clear();

            // If created presets are empty or there is no preset with id as current user preset we create his own preset
            if (createdPresets.IsNullOrEmpty() || !createdPresets.Any(p => p.Id == currentUserSetup.PresetId))
            {
                AvatarGaragePresetData currentDefaultAvatarPreset = currentUserSetup.ToDefaultAvatarGaragePresetData();
                currentDefaultAvatarPreset.Title = I18n.Get("GarageDefaultPresetTitle");
                currentUserSetup.PresetId = currentDefaultAvatarPreset.Id;
                genderFilteredPresets.Add(currentDefaultAvatarPreset);
            }
            // Only custom presets whose Gender matches the current gender code are added; the
            // default preset above is added whatever the gender.
            genderFilteredPresets.AddRange(createdPresets
                .Where(p => p.Gender == currentGender.Code)
                .ToList());

            // Puts the active preset at index 0 so it appears first in the list.
            genderFilteredPresets.MoveToFront(p => p.Id == currentUserSetup.PresetId);

            list.Clear();
            // The PresetId passed here lets the scroll view mark the active preset as selected.
            avatarSetupScrollView.Init(list, presetTemplate, genderFilteredPresets, LoadPresetData,
                currentUserSetup.PresetId);
            avatarSetupScrollView.ItemSelectClicked += SetUserAvatarPreset;
            avatarSetupScrollView.ItemEditClicked += EditUserAvatarPreset;

            // Waiting for the end of the frame lets the initialised items exist before the list is
            // made visible and the spinner is hidden.
            await Awaitable.EndOfFrameAsync();
            list.style.display = DisplayStyle.Flex;

            loadingSpinner.SetDisplay(false);
            ReScan();
        }

        /// <summary>
        /// Declared async void because it is an event handler; a failed save is caught below and
        /// reported as Failed rather than thrown.
        /// </summary>
        private async void SetUserAvatarPreset(int index)
        {
            ReScan();
            // Ignores indexes past the end, for example index 3 when there are 3 presets.
            if (genderFilteredPresets.Count <= index)
            {
                return;
            }

            AvatarGaragePresetData selectedPreset = genderFilteredPresets[index];

            UserAvatarSetup initialSetup = currentUserSetup.DeepCopy();

            UserAvatarSetup newSetup = new()
            {
                // Save Presets created by default as default
                PresetId = "default_custom_preset".Equals(selectedPreset.Id) ? selectedPreset.OriginalPresetId : selectedPreset.Id,
                Parts = new List<AvatarPart>(selectedPreset.Parts),
            };

            // Replaced before the save is awaited, so later thumbnails and edits use the new parts
            // even if the save fails; the Failed message carries both setups.
            currentUserSetup = newSetup;

            UserAvatarSetupChangedMessage userAvatarSetupChangedMessage =
                new(newSetup, initialSetup, UserAvatarSetupChangedMessage.Status.Started);
            // Listeners hear Started before the save, then Done with the setup the manager
            // returned, or Failed.
            messenger.PublishOnUIThread(userAvatarSetupChangedMessage);

            try
            {
                newSetup = await avatarInfoManager.SetCurrentAvatarSetupAsync(newSetup);
                userAvatarSetupChangedMessage = new UserAvatarSetupChangedMessage(newSetup, initialSetup,
                    UserAvatarSetupChangedMessage.Status.Done);
                messenger.PublishOnUIThread(userAvatarSetupChangedMessage);
            }
            catch
            {
                userAvatarSetupChangedMessage = new UserAvatarSetupChangedMessage(newSetup, initialSetup,
                    UserAvatarSetupChangedMessage.Status.Failed);
                messenger.PublishOnUIThread(userAvatarSetupChangedMessage);
            }
        }

        private void EditUserAvatarPreset(int index)
        {
            AvatarGaragePresetData selectedPreset = genderFilteredPresets[index];

            // The default preset cannot be edited in place; it goes through CreatePreset, which
            // opens the garage with a new preset built from the current setup.
            if ("default_custom_preset".Equals(selectedPreset.Id))
            {
                CreatePreset(I18n.Get("GarageDefaultPresetTitle"));
                return;
            }

            UserAvatarSetup initialUserAvatarSetup = currentUserSetup.DeepCopy();
            AvatarGaragePresetData setup = selectedPreset.DeepCopy();
            // Parts the preset lacks are filled in from the user's current setup before it is
            // handed to the garage.
            setup.AddMissingParts(initialUserAvatarSetup.Parts);

            Close();

            // The flag tells the garage whether the edited preset is the one currently applied.
            Screens.NavigateTo(new GarageScreenAddress(setup, initialUserAvatarSetup.PresetId == selectedPreset.Id));
        }

        /// <summary>
        /// Builds a setup from the current one with the preset's equipment parts, loads its prefabs
        /// outside the lock so loads can overlap, then renders under the semaphore; a failed load
        /// throws, and a closed screen yields null.
        /// </summary>
        private async Task<Texture2D> LoadPresetData(int index)
        {
            AvatarGaragePresetData preset = genderFilteredPresets[index];
            UserAvatarSetup setup = new UserAvatarSetupBuilder(currentUserSetup.DeepCopy())
                .WithChangedEquipmentParts(preset.Parts).Build();

            if (!await assetInstanceManager.LoadPrefabsAsync(setup))
            {
                throw new Exception($"Failed to load {preset.Title}");
            }

            await loadPresetSemaphore.WaitAsync();
            if (isScreenClosed)
            {
                // The try/finally below has not been entered yet, so the semaphore has to be
                // released by hand here.
                loadPresetSemaphore.Release();
                return null;
            }

            try
            {
                await renderRider.Setup(setup, closeCancellation.Token);
                // Close may also come while the setup or the end of the frame below is awaited.
                if (isScreenClosed)
                {
                    return null;
                }
                renderRider.StopAtPose();
                // Each thumbnail is rendered at a fixed 412 by 512 size.
                renderRider.Resize(412, 512);
                // Waiting for the end of the frame gives the renderer time to draw the pose before
                // the render texture is saved.
                await Awaitable.EndOfFrameAsync();
                if (isScreenClosed)
                {
                    return null;
                }
                return renderRider.SaveRenderTextureSnapshot();
            }
            finally
            {
                // Ensure that lock will be released if exception happens
                loadPresetSemaphore.Release();
            }
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // The back button takes focus by default.
            navigationToSet.Default = backButton;

            // ToList takes the focusable elements once, and each then has all four directions set
            // through the navigation helper.
            IEnumerable<VisualElement> focusable = root.Query().Where(x => x.focusable).ToList();
            foreach (VisualElement focusableElement in focusable)
            {
                focusableElement.Navigation(navigation)
                    .Left(root, default)
                    .Right(root, default)
                    .Up(root, default)
                    .Down(root, default);
            }
        }

        #endregion
    }
}
