/*
 * Lets the player switch the rider to the other gender and recolour its body, previewing both
 * choices and writing them only when the screen closes. LoadViews wires the elements and starts
 * LoadAvatar. LoadAvatar reads the current setup, body colour and gender, builds a preview setup
 * for the other gender, sizes the preview and shows the card for the gender not selected.
 * SelectGender swaps the preview between the two setups, and the colour slider tints body and head
 * once loading finishes. Close hides the controls behind a spinner and awaits Save, which persists
 * and announces any change, then opens the avatar presets screen.
 */
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider;
using static Sydenor.UI.Common.Consts.Colors;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Garage.Avatar;
using Sydenor.UI.UIToolkit.Garage.Menu;
using Sydenor.UI.UserProfile.AvatarSetup;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.Garage
{
    /// <summary>
    /// The original fields are captured once in LoadAvatar and the selected fields track the
    /// player's choice; Save compares the two pairs to decide what to write.
    /// </summary>
    public class GenderSelectionScreen: UitkScreen, IScaling<DashboardScaling>
    {
        private MenuButton backButton;
        private LoadingSpinner loadingSpinner;
        
        private VisualElement maleAvatar;
        private Label maleLabel;
        private Button selectMaleButton;
        
        private VisualElement femaleAvatar;
        private Label femaleLabel;
        private Button selectFemaleButton;
        
        private ColorSlider colorSlider;
        private AvatarView avatarView;

        private IAvatarInfoManager avatarInfoManager;
        private IUserAvatarManager userAvatarManager;
        
        /// <summary>
        /// Stays null until LoadAvatar reaches the gender lookup; Save reads null as "nothing
        /// loaded, nothing to save".
        /// </summary>
        private AvatarGenderItem originalGender;
        /// <summary>
        /// Holds the codes "male" or "female" as passed by the select buttons or copied from
        /// originalGender.
        /// </summary>
        private string selectedGender;
        
        /// <summary>
        /// Both colours are colour strings from ToUnityColorString, so changes are detected by
        /// plain string equality.
        /// </summary>
        private string originalColor;
        private string selectedColor;

        private UserAvatarSetup originalAvatarSetup;
        /// <summary>
        /// Used only for the preview; it is built locally and never saved as it stands.
        /// </summary>
        private UserAvatarSetup otherGenderSetup;
        private AvatarGaragePresetData otherGenderPreset;
        
        /// <summary>
        /// False while LoadAvatar runs, so slider moves in that window are only recorded and never
        /// tint the preview.
        /// </summary>
        private bool avatarLoaded;
        /// <summary>
        /// Kept so Close can tell whether a save is still running.
        /// </summary>
        private Task saveAndClose;
        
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
            backButton.Set(null, "Images/Design3/Garage/Icons/icon-back");
            // Mouse click and navigation submit both close; the guard in Close makes repeats
            // harmless.
            backButton.RegisterCallback<ClickEvent>(_ => Close());
            backButton.RegisterCallback<NavigationSubmitEvent>(_ => Close());
            
            loadingSpinner = root.AssertQ<LoadingSpinner>("LoadingSpinner");
            loadingSpinner.SetDisplay(false);
            
            colorSlider = root.AssertQ<ColorSlider>("ColorSlider");
            colorSlider.SelectedColorChanged = SelectedColorChanged;

            maleAvatar = root.AssertQ("MaleAvatar");
            maleLabel = maleAvatar.AssertQ<Label>("Label");
            selectMaleButton = maleAvatar.AssertQ<Button>("SelectButton");
            // Each button passes its fixed gender code, which SelectGender compares with
            // originalGender.Code to pick the preview setup.
            selectMaleButton.Clicked(() => SelectGender("male").AsyncCall());
            
            femaleAvatar = root.AssertQ("FemaleAvatar");
            femaleLabel = femaleAvatar.AssertQ<Label>("Label");
            selectFemaleButton = femaleAvatar.AssertQ<Button>("SelectButton");
            selectFemaleButton.Clicked(() => SelectGender("female").AsyncCall());
            
            // Both callbacks hide the part details, so the preview shows only the whole avatar
            // before and after each load.
            avatarView = new AvatarView(root.AssertQ("AvatarView"))
            {
                LoadingAvatar = () =>
                {
                    avatarView.ShowPartDetails(false);
                },
                
                AvatarLoaded = () =>
                {
                    avatarView.ShowPartDetails(false);
                    ReScan();
                }
            };
            
            // Runs last, because LoadAvatar uses the spinner, slider, cards and avatar view
            // queried above.
            LoadAvatar().AsyncCall();
        }

        public override void OnEscape()
        {
            Close();
        }
        
        public override void Close()
        {
            // Back or Escape again while the save runs starts no second save.
            if (saveAndClose?.IsCompleted == false)
            {
                return;
            }
            
            // The shared rider model is destroyed once per close, before the save starts.
            RenderedRiderModelView.DestroySharedInstanceImmediate();
            // The task is stored before AsyncCall so a later Close sees it while it is still
            // incomplete.
            saveAndClose = SaveAndClose();
            saveAndClose.AsyncCall();
        }

        private async Task SaveAndClose()
        {
            // Hiding every control during the save stops further gender or colour input from
            // changing the selected values Save is reading.
            loadingSpinner.SetDisplay(true);
            colorSlider.visible = false;
            avatarView.SetDisplay(false);
            selectMaleButton.SetDisplay(false);
            selectFemaleButton.SetDisplay(false);
            maleAvatar.SetDisplay(false);
            femaleAvatar.SetDisplay(false);
            
            await Save();
            
            // Closing and navigation happen only after Save's await returns.
            base.Close();
            
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.AvatarPresets));
        }
        
        private async Task Save()
        {
            // Leaving before the rider's gender has loaded, or with the gender and colour both
            // unchanged, writes nothing and publishes no messages, so closing without edits never
            // touches the profile.
            if (originalGender == null || selectedGender == originalGender.Code && selectedColor == originalColor)
            {
                return;
            }
            
            var genderChanged = selectedGender != originalGender.Code;
            
            if (genderChanged)
            {
                // A custom preset of the new gender wins over that gender's default preset.
                if (otherGenderPreset != null)
                {
                    await userAvatarManager.SaveAndGetCurrentAvatarSetupAsync(builder => builder.WithGaragePreset(otherGenderPreset));
                }
                else
                {
                    var defaultPreset = await userAvatarManager.GetDefaultPresetForGender(selectedGender);
                    await userAvatarManager.SaveAndGetCurrentAvatarSetupAsync(builder => builder.WithPreset(defaultPreset));
                }
                
                // Published once per gender change, whether or not the colour also changed.
                messenger.PublishOnUIThread(new AvatarGenderChangedMessage());
            }

            if (selectedColor != originalColor)
            {
                UserAvatarSetup setup;

                // With a new gender, the preset is saved again to get the new gender's current
                // setup, so the colour lands on that setup rather than the original one. Example:
                // male with red, switched to female and blue: the female preset is saved, then its
                // returned setup gets a blue body.
                if (genderChanged)
                {
                    if (otherGenderPreset != null)
                    {
                        setup = await userAvatarManager.SaveAndGetCurrentAvatarSetupAsync(builder => builder.WithGaragePreset(otherGenderPreset));
                    }
                    else
                    {
                        var defaultPreset = await userAvatarManager.GetDefaultPresetForGender(selectedGender);
                        setup = await userAvatarManager.SaveAndGetCurrentAvatarSetupAsync(builder => builder.WithPreset(defaultPreset));
                    }
                }
                else
                {
                    // With the gender unchanged, the setup captured at load is recoloured.
                    setup = originalAvatarSetup;
                }

                // Keeps the body part's Id and swaps only its colour; First throws if the setup
                // has no body part.
                setup = new UserAvatarSetupBuilder(setup)
                    .WithChangedPart(new UserAvatarPartItem
                        { Category = "body", Id = setup.Parts.First(p => p.Category == "body").Id, Color = selectedColor })
                    .Build();

                // Started carries the new setup and the original setup; Done carries the setup
                // returned by SetCurrentAvatarSetupAsync, and Failed carries the locally built
                // one.
                var message = new UserAvatarSetupChangedMessage(setup, originalAvatarSetup,
                    UserAvatarSetupChangedMessage.Status.Started);

                messenger.PublishOnUIThread(message);

                try
                {
                    setup = await avatarInfoManager.SetCurrentAvatarSetupAsync(setup);
                    message = new UserAvatarSetupChangedMessage(setup, originalAvatarSetup,
                        UserAvatarSetupChangedMessage.Status.Done);
                    
                    messenger.PublishOnUIThread(message);
                }
                catch (Exception _)
                {
                    message = new UserAvatarSetupChangedMessage(setup, originalAvatarSetup,
                        UserAvatarSetupChangedMessage.Status.Failed);
                    
                    messenger.PublishOnUIThread(message);
                }
            }
        }
        
        private void SelectedColorChanged(AvatarPartItem item, Color color)
        {
            // The colour is recorded before either early return, so Save always sees the latest
            // slider value.
            selectedColor = color.ToUnityColorString();
            
            if (selectedColor == originalColor)
            {
                return;
            }
            
            if (!avatarLoaded)
            {
                return;
            }
            
            // Body and head get the same tint, although Save writes only the body part's colour.
            avatarView.SetColor("body", color);
            avatarView.SetColor("head", color);
        }

        private async Task LoadAvatar()
        {
            // Cleared first, so slider moves during a reload are not applied to the preview.
            avatarLoaded = false;
            
            loadingSpinner.SetDisplay(true);
            colorSlider.visible = false;
            avatarView.SetDisplay(false);
            
            originalAvatarSetup = await userAvatarManager.GetCurrentUserAvatarSetupAsync();
            var bodyPart = await userAvatarManager.GetCurrentSetupPartAsync("body");
            originalColor = bodyPart.Color;
            // The slider starts on the body part's item with the saved colour.
            colorSlider.Set(await userAvatarManager.GetAvatarPartItemById(bodyPart.Id), originalColor.ToUnityColor());

            originalGender = await userAvatarManager.GetUserAvatarGenderAsync();
            selectedGender = originalGender.Code;
            // Any code other than "male" is laid out as female here.
            var maleSelected = originalGender.Code == "male";
            
            var presets = await avatarInfoManager.GetCustomUserAvatarPresetsAsync();
            
            // Without a custom preset of the other gender, that gender's default preset is used and
            // otherGenderPreset stays null; Save checks that null to pick the default preset
            // again.
            otherGenderPreset = presets?.FirstOrDefault(p => p.Gender == (maleSelected ? "female" : "male"));
            if (otherGenderPreset == null)
            {
                var defaultPreset = await userAvatarManager.GetDefaultPresetForGender(maleSelected ? "female" : "male");
                otherGenderSetup = new UserAvatarSetupBuilder().WithPreset(defaultPreset).Build();
            }
            else
            {
                otherGenderSetup = new UserAvatarSetupBuilder().WithGaragePreset(otherGenderPreset).Build();
            }

            // The preview takes its height from the laid-out model view and a width of height /
            // 1.71, so a height of 513 gives a width of 300.
            var height = maleAvatar.Q("ModelView").resolvedStyle.height;
            var width = height / 1.71f;
            
            maleAvatar.Q("ModelView").style.width = width;
            femaleAvatar.Q("ModelView").style.width = width;
            
            avatarView.Root.style.height = height;
            avatarView.Root.style.width = width;
            
            // The preview always starts with the current saved setup.
            avatarView.LoadAvatar(originalAvatarSetup);
            
            // The current gender's label uses the default text colour and the other uses the muted
            // colour.
            maleLabel.style.color = maleSelected ? Design3.Text.Default : Design3.Text.Muted;
            femaleLabel.style.color = !maleSelected ? Design3.Text.Default : Design3.Text.Muted;

            // Only the card and button of the other gender show; a male rider sees only the female
            // card.
            selectMaleButton.SetDisplay(!maleSelected);
            selectFemaleButton.SetDisplay(maleSelected);
            maleAvatar.SetDisplay(!maleSelected);
            femaleAvatar.SetDisplay(maleSelected);
            
            loadingSpinner.SetDisplay(false);
            avatarView.SetDisplay(true);
            colorSlider.visible = true;
            
            avatarLoaded = true;
        }

        private async Task SelectGender(string gender)
        {
            // Clicking the gender already chosen reloads nothing.
            if (selectedGender == gender)
            {
                return;
            }
            
            selectedGender = gender;
            
            // Returning to the starting gender shows the original setup again; nothing is saved
            // until the screen closes.
            avatarView.LoadAvatar(gender == originalGender.Code
                ? originalAvatarSetup
                : otherGenderSetup);
            
            var isMaleSelected = gender == "male";
            
            selectMaleButton.SetDisplay(!isMaleSelected);
            selectFemaleButton.SetDisplay(isMaleSelected);
            maleAvatar.SetDisplay(!isMaleSelected);
            femaleAvatar.SetDisplay(isMaleSelected);
        }
        
        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            // Focus starts on the back button.
            navigation.Default = backButton;

            // Every focusable element under root gets root as its target for left, right, up and
            // down.
            var elements = root.Query().Where(x => x.focusable).ToList();

            foreach (var element in elements)
            {
                element.Navigation(navigation)
                    .Left(root)
                    .Right(root)
                    .Up(root)
                    .Down(root);
            }
        }
    }
}
