/*
 * Drives an avatar setup list screen. Start fetches the current avatar setup, keeping one copy as
 * the baseline and one as the local working setup, and then lets the subclass fill Data through
 * LoadData. The selected item id and colour are the shared state: selection and colour changes
 * update them and the preview on the screen. On close, SaveChanges compares them with initialPart
 * to decide whether to save. Every close publishes a UserAvatarSetupChangedMessage: Skipped when
 * nothing is saved, otherwise Started and then Done or Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Coins;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    /// <summary>
    /// Controller of an avatar setup list screen: loads the list at start, keeps the selected item
    /// and colour, previews them on the screen's avatar, charges parts with coins, and saves the
    /// changed setup when the screen closes (only an owned selection is saved).
    /// </summary>
    public abstract class BaseAvatarPartSetupScreenController<T> : AppScreenController where T : IAvatarSetupListData
    {
        /// <summary>
        /// The screen component on the same GameObject, looked up in Awake.
        /// </summary>
        private BaseAvatarPartSetupScreen<T> screen;
        private ICoinsManager coinsManager;

        protected IUserAvatarManager userAvatarManager;
        protected IAvatarInfoManager avatarInfoManager;

        /// <summary>
        /// Filled by the subclass. It picks the part colour from the local setup and keys the part
        /// that is saved.
        /// </summary>
        protected string category;
        protected List<T> Data { get; set; }
        protected string currentSelectedItemId;
        protected string currentSelectedItemColor;
        /// <summary>
        /// Set only by user colour changes and never cleared here, so once set it makes CheckChange
        /// true.
        /// </summary>
        protected bool partColorChanged;
        /// <summary>
        /// When it is null, any non-null selection counts as a change in CheckChange.
        /// </summary>
        protected UserAvatarPartItem initialPart;
        /// <summary>
        /// Baseline used for the save builder and the messages; null when no setup was fetched.
        /// </summary>
        protected UserAvatarSetup initialAvatarSetup;
        /// <summary>
        /// Working copy; a new empty setup when none was fetched.
        /// </summary>
        protected UserAvatarSetup localAvatarSetup;

        public string CategoryId => category;

        /// <summary>
        /// Null (default) when Data is missing or no item has the selected id.
        /// </summary>
        private T SelectedItem => Data == null ? default : Data.FirstOrDefault(d => d.Id == currentSelectedItemId);

        /// <summary>
        /// The colours the selected item may take; empty when nothing is selected.
        /// </summary>
        protected Color[] AvailableColors =>
            SelectedItem?.AvailableColors?.Colors.Select(c => c.ToUnityColor()).ToArray() ?? Array.Empty<Color>();

        /// <summary>
        /// At least two colours are needed. A single colour offers no choice, so SetColors skips
        /// it.
        /// </summary>
        public bool AllowsColorChange => AvailableColors.Length > 1;
        /// <summary>
        /// Compared with true, so a missing item or a missing colour set gives false.
        /// </summary>
        protected bool AllowsColorGradient => SelectedItem?.AvailableColors?.IsGradient == true;

        protected override void Awake()
        {
            base.Awake();
            screen = GetComponent<BaseAvatarPartSetupScreen<T>>();
            userAvatarManager = IoC.Get<IUserAvatarManager>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            coinsManager = IoC.Get<ICoinsManager>();
        }

        protected override void Start()
        {
            base.Start();
            // Loading starts in Start, after Awake has fetched the managers.
            Load();
        }

        /// <summary>
        /// Fills Data and the current selection; false when there is nothing to show.
        /// </summary>
        protected abstract Task<bool> LoadData();

        /// <summary>
        /// A retry reruns the whole load, including the setup fetch and both copies.
        /// </summary>
        public void RetryLoadData() => Load();

        private async void Load()
        {
            // The indicator is shown on every attempt and hidden on both outcomes.
            screen.ShowLoadingIndicator();
            bool loaded;
            try
            {
                var setup = await userAvatarManager.GetCurrentUserAvatarSetupAsync();
                // Two separate deep copies, so edits to the local setup leave the baseline
                // untouched.
                initialAvatarSetup = setup?.DeepCopy();
                localAvatarSetup = setup?.DeepCopy() ?? new UserAvatarSetup();
                loaded = await LoadData();
            }
            catch (Exception e)
            {
                // Any failure, in the setup fetch or in LoadData, ends as not loaded.
                log.Error(e, "Loading of avatar setup items failed: {Message}", e.Message);
                loaded = false;
            }

            // The screen may be destroyed while awaiting. Returning here keeps the code off
            // destroyed objects.
            if (IsDestroyed)
            {
                return;
            }

            if (loaded)
            {
                LoadDataSuccess();
            }
            else
            {
                screen.HideLoadingIndicator();
                // Null data tells the screen that loading failed.
                screen.ReloadData(null);
            }
        }

        protected virtual void LoadDataSuccess()
        {
            // `??=` keeps a colour LoadData already chose. Otherwise the category's colour comes
            // from the local setup, or stays null when the setup has no part in this category.
            currentSelectedItemColor ??= localAvatarSetup.Parts.FirstOrDefault(p => p.Category == category)?.Color;
            screen.ReloadData(Data);
            // Index -1 when the selected id is missing from Data.
            screen.SetSelectedItem(GetSelectedItemIndex());
            screen.ScrollToSelectedItem();
            screen.HideLoadingIndicator();
            // Runs the selection logic, so the colour slider matches the loaded selection.
            SelectedItemChanged(currentSelectedItemId);
        }

        protected int GetSelectedItemIndex() => Data?.FindIndex(d => d.Id == currentSelectedItemId) ?? -1;

        public virtual void SelectedItemChanged(string id)
        {
            currentSelectedItemId = id;
            // Colours are set before the slider visibility is updated.
            SetColors();
            screen.SetColorSliderVisibility();
        }

        protected virtual void SetColors()
        {
            if (!AllowsColorChange)
            {
                return;
            }

            screen.SetColorSliderColors(AvailableColors, AllowsColorGradient);
            // An empty colour falls back to the first available colour, which exists because
            // AllowsColorChange needs at least two.
            screen.SetColorSliderSelectedColor(string.IsNullOrEmpty(currentSelectedItemColor)
                ? AvailableColors.First()
                : currentSelectedItemColor.ToUnityColor());
        }

        protected void SetSelectedColor(string color)
        {
            currentSelectedItemColor = color;
            // Unlike SelectedColorChanged, this leaves partColorChanged alone, so a colour set by
            // code does not count as a user change.
            screen.SetColorSelectorValue(color.ToUnityColor());
        }

        public void SelectedColorChanged(Color color)
        {
            // Stored as a string so it can go into the saved part; the flag makes CheckChange true
            // even for the same item.
            currentSelectedItemColor = color.ToUnityColorString();
            partColorChanged = true;
            SetColorToModel(color);
        }

        protected virtual void SetColorToModel(Color color)
        {
            screen.SetModelPartColor(category, color);
        }

        /// <summary>
        /// Shows the part on the avatar in its first colour; other items are shown by their own
        /// screens.
        /// </summary>
        public virtual void SetPartToModel(T part)
        {
            // The id is recorded for every item, but only an AvatarPartItem is put on the model.
            currentSelectedItemId = part.Id;
            if (part is AvatarPartItem item)
            {
                // Takes the item's first colour, or white when it has none.
                var color = item.AvailableColors?.Colors.FirstOrDefault()?.ToUnityColor() ?? Color.white;
                // Started without awaiting, so selection returns before the part has loaded.
                screen.SetModelPart(item.Category, item.Gender, item.Id, color).AsyncCall();
            }
        }

        /// <summary>
        /// Asks to confirm the purchase of a part, or tells that the coins do not reach its price.
        /// Only parts are sold here: the confirmation dialog shows a part.
        /// </summary>
        public void InitPurchasePart(IAvatarSetupListData part)
        {
            // Only AvatarPartItem can be bought; other items are ignored.
            if (part is not AvatarPartItem item)
            {
                return;
            }

            // A null price counts as 0, and a balance equal to the price passes: 100 coins buy a
            // 100-coin part.
            if (coinsManager.GetBalance() < (item.Price ?? 0))
            {
                screen.ShowCoinsNeededDialog();
                return;
            }

            screen.ShowConfirmPurchaseDialog(item);
        }

        /// <summary>
        /// Charges the part's price in coins; false when the charge failed.
        /// </summary>
        public virtual async Task<bool> ConfirmPurchasePart(AvatarPartItem part)
        {
            // Only the exception decides the outcome; the first tuple value is discarded.
            var (_, exception) = await coinsManager.ChargePartAsync(part.Id);
            if (exception != null)
            {
                log.Warn(exception, "Purchase of avatar part {Part} failed", part.Id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Changed when the id differs from the initial part, for example "a" against "b", or when
        /// the colour was changed by the user.
        /// </summary>
        protected virtual bool CheckChange() => initialPart?.Id != currentSelectedItemId || partColorChanged;

        /// <summary>
        /// The change is one part of this category, with the selected id and colour.
        /// </summary>
        protected virtual UserAvatarSetupBuilder UpdateSetupModel(UserAvatarSetupBuilder builder) =>
            builder.WithChangedPart(new UserAvatarPartItem
            {
                Category = category,
                Id = currentSelectedItemId,
                Color = currentSelectedItemColor
            });

        public override void OnClose()
        {
            base.OnClose();
            // The save starts after the base close and runs on asynchronously.
            SaveChanges();
        }

        /// <summary>
        /// A selection the user does not own, or no change, is skipped and the saved setup stays.
        /// </summary>
        private async void SaveChanges()
        {
            // Nothing is saved when there is no data, when the selection is not owned (or is
            // missing), or when nothing changed.
            if (Data == null || SelectedItem?.Owned != true || !CheckChange())
            {
                // Skipped carries the baseline as both the new and the old setup.
                messenger.PublishOnUIThread(new UserAvatarSetupChangedMessage(initialAvatarSetup, initialAvatarSetup,
                    UserAvatarSetupChangedMessage.Status.Skipped));
                return;
            }

            // The expected setup, built from the baseline, is used in the Started and Failed
            // messages. The save itself applies UpdateSetupModel to the manager's own builder.
            var newSetup = UpdateSetupModel(new UserAvatarSetupBuilder(initialAvatarSetup)).Build();
            messenger.PublishOnUIThread(new UserAvatarSetupChangedMessage(newSetup, initialAvatarSetup,
                UserAvatarSetupChangedMessage.Status.Started));
            try
            {
                var saved = await userAvatarManager.SaveAndGetCurrentAvatarSetupAsync(b => UpdateSetupModel(b));
                // Done carries the setup the manager returned, not the locally built one.
                messenger.PublishOnUIThread(new UserAvatarSetupChangedMessage(saved, initialAvatarSetup,
                    UserAvatarSetupChangedMessage.Status.Done));
            }
            catch (Exception e)
            {
                log.Error(e, "Saving of the avatar setup failed: {Message}", e.Message);
                messenger.PublishOnUIThread(new UserAvatarSetupChangedMessage(newSetup, initialAvatarSetup,
                    UserAvatarSetupChangedMessage.Status.Failed));
            }
        }
    }
}
