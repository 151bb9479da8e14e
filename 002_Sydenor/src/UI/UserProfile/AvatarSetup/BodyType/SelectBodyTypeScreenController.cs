/*
 * Drives the avatar body-type selection screen. It loads the genders, the user's gender, the body
 * parts and the head part of the current setup, then lists only the body parts matching the
 * selected gender. Picking another gender applies that gender's default preset, saves it, makes it
 * the new baseline for change detection and reloads the list, checking after each await that the
 * component still exists. Colour changes go to the body and, through UpdateSetupModel, to the
 * remembered head part, and they are mirrored on the screen's body preview.
 */
#region

using Sydenor.Backend.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using PeldaRia.Utils.Attributes;
using UnityEngine;

#endregion

namespace Sydenor.UI.UserProfile.AvatarSetup.BodyType
{
    public class SelectBodyTypeScreenController : Part.SelectPartScreenController
    {
        private SelectBodyTypeScreenBase screen;
        private AvatarGenderItem          selectedGender;
        private List<AvatarGenderItem>    allGenders;
        private List<AvatarPartItem>      allItems;
        private string                    currentSelectedHeadId;
        private bool                      genderChanged;

        [AccessedThrough("Unity")]
        protected override void Awake()
        {
            base.Awake();

            screen   = GetComponent<SelectBodyTypeScreenBase>();
            // The inherited category decides which parts LoadData fetches for this screen.
            category = "body";
        }

        protected override async Task<bool> LoadData()
        {
            allGenders = await userAvatarManager.GetAllGendersAsync();

            selectedGender = await userAvatarManager.GetUserAvatarGenderAsync();

            allItems = await userAvatarManager.GetUserCategoryPartsAsync(category);

            var userAvatarSetup = await userAvatarManager.GetCurrentUserAvatarSetupAsync();

            // First throws if the setup has no head part. The id is kept for UpdateSetupModel.
            currentSelectedHeadId = userAvatarSetup.Parts.First(p => p.Category == "head").Id;

            // Loading counts as failed when the base load fails or either list is empty.
            return await base.LoadData() && allGenders.Any() && allItems.Any();
        }

        protected override void LoadDataSuccess()
        {
            // Data is narrowed to the selected gender's parts before the base success handling
            // runs.
            Data = GetAvatarGenderParts(selectedGender);

            base.LoadDataSuccess();

            // If the selected gender is not found in the list, IndexOf passes -1.
            screen.SetGenders(allGenders, allGenders.IndexOf(selectedGender));

            SetSelectedItemAndHideLoading();
        }

        public async void SelectGender(int index)
        {
            var gender = allGenders[index];

            // Genders are compared by Id, so picking the current gender again does nothing and
            // shows no loading indicator.
            if (gender.Id == selectedGender.Id)
            {
                return;
            }

            screen.ShowLoadingIndicator(I18n.General.Get("loading", true), screen.Close);

            var defaultPresetForGender = await userAvatarManager.GetDefaultPresetForGender(gender.Code);

            // The component can be destroyed during an await. Each await is followed by this
            // check, so no further screen or model work happens after destruction.
            if (IsDestroyed)
            {
                return;
            }

            var newSetup = await userAvatarManager.SaveAndGetCurrentAvatarSetupAsync(builder =>
                                                                                     {
                                                                                         builder.WithPreset(defaultPresetForGender);
                                                                                     });


            if (IsDestroyed)
            {
                return;
            }

            // A copy of the saved setup becomes the new baseline. genderChanged makes CheckChange
            // report a change no matter what is edited afterwards.
            initialAvatarSetup    = newSetup.DeepCopy();
            genderChanged         = true;
            currentSelectedHeadId = newSetup.Parts.First(p => p.Category == "head").Id;

            await screen.UpdateAvatar(newSetup);

            if (IsDestroyed)
            {
                return;
            }

            Data = GetAvatarGenderParts(gender);

            // Selection and colour follow the body part of the newly saved setup, so the reloaded
            // list highlights it.
            currentSelectedItemId    = newSetup.Parts.First(p => p.Category == "body").Id;
            currentSelectedItemColor = newSetup.Parts.First(p => p.Category == "body").Color;

            selectedGender = gender;

            messenger.PublishOnUIThread(new AvatarGenderChangedMessage());

            SetSelectedItemAndHideLoading();
        }

        protected override bool CheckChange()
        {
            if (genderChanged)
            {
                return true;
            }

            return base.CheckChange();
        }

        protected override UserAvatarSetupBuilder UpdateSetupModel(UserAvatarSetupBuilder builder)
        {
            builder = base.UpdateSetupModel(builder);

            // need to set our saved (unchanged colored) head as changed color in body changes are done in an extra call...
            if (partColorChanged)
            {
                // currentSelectedHeadId is refreshed on load and on every gender change, so the
                // head written here matches the current setup.
                builder.WithChangedPart(new UserAvatarPartItem
                                        {
                                            Category = "head",
                                            Id       = currentSelectedHeadId,
                                            Color    = currentSelectedItemColor
                                        });
            }

            return builder;
        }

        protected override void SetColorToModel(Color color)
        {
            base.SetColorToModel(color);

            // Also tints the screen's body-coloured parts so the preview matches the model.
            screen.SetBodyColoredPartsColor(color);
        }

        private void SetSelectedItemAndHideLoading()
        {
            // The list is reloaded before selecting, so the index from GetSelectedItemIndex refers
            // to the new Data. SelectedItemChanged runs last, after the loading indicator is
            // hidden.
            screen.ReloadData(Data);
            screen.SetSelectedItem(GetSelectedItemIndex());

            screen.ScrollToSelectedItem();

            screen.HideLoadingIndicator();

            SelectedItemChanged(currentSelectedItemId);
        }

        private List<AvatarPartItem> GetAvatarGenderParts(AvatarGenderItem gender)
        {
            if (allItems != null)
            {
                // Parts are matched by gender code. Before allItems is loaded, an empty list is
                // returned.
                return allItems.Where(p => p.Gender == gender.Code).ToList();
            }

            return new List<AvatarPartItem>();
        }
    }
}
