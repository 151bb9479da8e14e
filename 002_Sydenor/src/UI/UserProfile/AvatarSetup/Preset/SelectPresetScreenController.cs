/*
 * Controller for the preset screen. It loads presets that match the user's gender, marks which
 * ones are owned, and preselects the saved preset. SetPreset copies a preset's parts into the
 * local avatar setup and loads them into the model at the same time. CheckChange and
 * UpdateSetupModel compare the selection, the restore flag and the colour change against the saved
 * setup to decide what gets written. ShowRestore drives the screen's restore button after loading
 * and after each SetPreset.
 */
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using PeldaRia.Utils;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.UserProfile.AvatarSetup.Preset
{
    public class SelectPresetScreenController : BaseAvatarPartSetupScreenController<AvatarPresetData>
    {
        private SelectPresetScreenBase screen;
        /// <summary>
        /// This is true when the last preset chosen equals the saved one, so choosing the saved
        /// preset again counts as a change.
        /// </summary>
        private bool presetRestored;
        private UserAvatarSetup currentSetup;

        /// <summary>
        /// This is true only when the selected preset is the saved one and at least one of its
        /// parts differs by Id from the local part of the same category. Categories with no local
        /// part do not count. For example, saved hair H1 with local hair H2 gives true.
        /// </summary>
        public bool ShowRestore => Data.IsNullOrEmpty() ? false : 
            currentSelectedItemId == currentSetup.PresetId && 
            Data.FirstOrDefault(d => d.Id == currentSelectedItemId)?.Parts.Any(part =>
            {
                var currentPart = localAvatarSetup.Parts.FirstOrDefault(p => p.Category == part.Category);
                return currentPart != null && currentPart.Id != part.Id;
            }) == true;

        protected override void Awake()
        {
            base.Awake();
            screen = GetComponent<SelectPresetScreenBase>();
        }

        protected override bool CheckChange()
        {
            if (currentSetup == null || string.IsNullOrEmpty(currentSelectedItemId))
            {
                return false;
            }
            // The saved preset, with no restore and no colour change, has nothing to save.
            if (currentSetup.PresetId == currentSelectedItemId && !presetRestored && !partColorChanged)
            {
                return false;
            }

            return true;
        }

        protected override void SetColors()
        {
            if (!AllowsColorChange)
            {
                return;
            }

            screen.SetColorSliderColors(AvailableColors, AllowsColorGradient);
            // The first available colour becomes the selected colour.
            SetSelectedColor(AvailableColors.First().ToUnityColorString());
        }

        protected override UserAvatarSetupBuilder UpdateSetupModel(UserAvatarSetupBuilder builder)
        {
            var preset = Data.FirstOrDefault(p => p.Id == currentSelectedItemId);
            if (preset == null)
            {
                return builder;
            }

            // Avoid replacing all parts to avoid taking any selected (non-owned) element for all the categories
            if (currentSetup.PresetId != currentSelectedItemId || presetRestored)
            {
                builder.WithPreset(preset);
            }

            // Each colourable category gets the preset's part Id with the selected colour. A
            // category without a preset part is logged and skipped.
            if (partColorChanged)
            {
                foreach(var category in preset.ColorableCategories)
                {
                    var presetPart = preset.Parts.FirstOrDefault(p => p.Category == category);
                    if (presetPart == null)
                    {
                        log.Warn($"Missing part for category: '{category}'");
                        continue;
                    }

                    builder.WithChangedPart(new UserAvatarPartItem()
                    {
                        Category = category,
                        Color = currentSelectedItemColor,
                        Id = presetPart.Id
                    });
                }
            }

            return builder;
        }

        protected override async Task<bool> LoadData()
        {
            var allPresets = await userAvatarManager.GetUserAvatarPresets();
            var currentGender  = await userAvatarManager.GetUserAvatarGenderAsync();

            currentSetup = await userAvatarManager.GetCurrentUserAvatarSetupAsync();

            // Only presets whose Gender equals the current gender's Code are kept.
            var genderFilteredPresets = allPresets.Where(preset => preset.Gender == currentGender.Code).ToList();

            foreach (var preset in genderFilteredPresets)
            {
                 // Ownership is checked one preset at a time, each awaited in turn.
                 preset.Owned = await preset.UserOwnsPreset(avatarInfoManager);
            }

            Data = genderFilteredPresets;

            // The saved preset becomes the initial selection; ShowRestore is false when it is not
            // among the loaded presets.
            currentSelectedItemId = currentSetup.PresetId;

            // Success requires at least one preset for the user's gender.
            return !Data.IsNullOrEmpty();
        }

        protected override void LoadDataSuccess()
        {
            base.LoadDataSuccess();
            screen.UpdateRestoreButton(ShowRestore);
        }

        public async void SetPreset(AvatarPresetData preset)
        {
            screen.ShowActivityIndicator();

            // Set before ShowRestore and CheckChange read it.
            presetRestored = preset.Id == currentSetup.PresetId;
            currentSelectedItemId = preset.Id;

            //Loads all the part and color data (tasks)
            var loadPartDataTask = new System.Collections.Generic.List<(AvatarPart Part, Color color)>();
            foreach (var part in preset.Parts)
            {
                // This replaces any local part of the same category, so each category holds the
                // preset's part.
                localAvatarSetup.Parts.RemoveAll(x => x.Category == part.Category);
                localAvatarSetup.Parts.Add(part);

                //Load color first to avoid double loading and overwritten color.
                if (preset.AvailableColors.Colors.Count > 1 && preset.ColorableCategories.Contains(part.Category) && !string.IsNullOrEmpty(currentSelectedItemColor))
                    loadPartDataTask.Add((part, currentSelectedItemColor.ToUnityColor()));
                else
                    loadPartDataTask.Add((part, part.Color.ToUnityColor()));
            }

            // The local setup already holds the preset's parts here. For a preset with one part
            // per category, every Id then matches, so restore is hidden.
            screen.UpdateRestoreButton(ShowRestore);

            //Load any updated part.
            await Task.WhenAll(loadPartDataTask.Select(async x =>
            {
                await screen.SetModelPart(x.Part.Category, preset.Gender, x.Part.Id, x.color);
            }));

            // If the component was destroyed during the awaits, the indicator is left alone.
            if (IsDestroyed)
            {
                return;
            }

            screen.HideActivityIndicator();
        }

        protected override void SetColorToModel(Color color)
        {
            // The colour goes to every colourable category of the selected preset.
            foreach (var category in Data.First(d => d.Id == currentSelectedItemId).ColorableCategories)
            {
                screen.SetModelPartColor(category, color);
            }
        }

        public void RestorePreset()
        {
            screen.ShowLoadingIndicator();

            var preset = Data.First(d => d.Id == currentSelectedItemId);

            // SetPreset is async void and not awaited, so the loading indicator is hidden once
            // SetPreset first yields. SetPreset's own activity indicator covers the part loads.
            SetPreset(preset);

            screen.HideLoadingIndicator();
        }
    }
}
