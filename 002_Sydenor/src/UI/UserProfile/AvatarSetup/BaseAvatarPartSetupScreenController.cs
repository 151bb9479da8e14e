using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Coins;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    /// <summary>
    /// Controller of a list screen that picks one item (part or preset) of an avatar category:
    /// loads the list, previews the chosen item and colour on the model, buys parts with coins,
    /// and on close saves the setup when something changed.
    /// </summary>
    public abstract class BaseAvatarPartSetupScreenController<T> : AppScreenController where T : IAvatarSetupListData
    {
        protected IUserAvatarManager userAvatarManager;
        protected IAvatarInfoManager avatarInfoManager;
        protected ICoinsManager coinsManager;

        protected string category;
        protected string currentSelectedItemId;
        protected string currentSelectedItemColor;
        protected bool partColorChanged;
        protected UserAvatarPartItem initialPart;
        protected UserAvatarSetup initialAvatarSetup;
        protected UserAvatarSetup localAvatarSetup;

        private BaseAvatarPartSetupScreen<T> screen;

        public List<T> Data { get; protected set; }

        public string CategoryId => category;

        protected T SelectedItem => Data == null ? default : Data.FirstOrDefault(d => d.Id == currentSelectedItemId);

        protected Color[] AvailableColors =>
            SelectedItem?.AvailableColors?.Colors.Select(c => c.ToUnityColor()).ToArray() ?? Array.Empty<Color>();

        /// <summary>
        /// The colour slider shows only when the selected item offers a choice of colours.
        /// </summary>
        public bool AllowsColorChange => AvailableColors.Length > 1;

        /// <summary>
        /// The colour data holds single colours only, so the slider steps between them.
        /// </summary>
        protected bool AllowsColorGradient => false;

        protected override void Awake()
        {
            base.Awake();
            userAvatarManager = IoC.Get<IUserAvatarManager>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            coinsManager = IoC.Get<ICoinsManager>();
            screen = GetComponent<BaseAvatarPartSetupScreen<T>>();
        }

        protected override async void Start()
        {
            base.Start();
            initialAvatarSetup = (await userAvatarManager.GetCurrentUserAvatarSetupAsync())?.DeepCopy();
            localAvatarSetup = initialAvatarSetup?.DeepCopy() ?? new UserAvatarSetup();
            await LoadAndShowData();
        }

        protected abstract Task<bool> LoadData();

        public void RetryLoadData() => LoadAndShowData().AsyncCall();

        private async Task LoadAndShowData()
        {
            screen.ShowLoadingIndicator();
            bool loaded;
            try
            {
                loaded = await LoadData();
            }
            catch (Exception e)
            {
                log.Error(e, "Loading the {Category} items failed", category);
                loaded = false;
            }

            if (IsDestroyed)
            {
                return;
            }

            screen.HideLoadingIndicator();
            if (loaded)
            {
                LoadDataSuccess();
            }
            else
            {
                screen.ReloadData(null);
            }
        }

        /// <summary>
        /// Shows the list with the current item selected and its colours on the slider.
        /// </summary>
        protected virtual void LoadDataSuccess()
        {
            screen.ReloadData(Data);
            screen.SetSelectedItem(GetSelectedItemIndex());
            screen.ScrollToSelectedItem();
            SetColors();
            screen.SetColorSliderVisibility();
        }

        protected int GetSelectedItemIndex() => Data?.FindIndex(d => d.Id == currentSelectedItemId) ?? -1;

        public void SelectedItemChanged(string itemId)
        {
            currentSelectedItemId = itemId;
            if (SelectedItem is AvatarPartItem part)
            {
                SetPartToModel(part);
            }

            SetColors();
            screen.SetColorSliderVisibility();
        }

        public virtual void SetPartToModel(AvatarPartItem part)
        {
            localAvatarSetup.Parts.RemoveAll(p => p.Category == part.Category);
            localAvatarSetup.Parts.Add(new AvatarPart { Category = part.Category, Id = part.Id, Color = currentSelectedItemColor });
            screen.SetModelPart(part.Category, part.Gender, part.Id,
                string.IsNullOrEmpty(currentSelectedItemColor) ? Color.white : currentSelectedItemColor.ToUnityColor()).AsyncCall();
        }

        /// <summary>
        /// Puts the item's colours on the slider and selects the current colour when the item
        /// offers it, else its first colour.
        /// </summary>
        protected virtual void SetColors()
        {
            if (!AllowsColorChange)
            {
                return;
            }

            screen.SetColorSliderColors(AvailableColors, AllowsColorGradient);
            var colors = SelectedItem.AvailableColors.Colors;
            SetSelectedColor(colors.Contains(currentSelectedItemColor) ? currentSelectedItemColor : colors.First());
        }

        protected void SetSelectedColor(string color)
        {
            currentSelectedItemColor = color;
            screen.SetColorSelectorValue(color.ToUnityColor());
        }

        public void SelectedColorChanged(Color color)
        {
            currentSelectedItemColor = color.ToUnityColorString();
            partColorChanged = true;
            SetColorToModel(color);
        }

        protected virtual void SetColorToModel(Color color)
        {
            screen.SetModelPartColor(category, color);
        }

        /// <summary>
        /// An item the rider cannot afford asks for coins; a part within reach asks to confirm.
        /// </summary>
        public void InitPurchasePart(IAvatarSetupListData item)
        {
            if (coinsManager.GetBalance() < (item.Price ?? 0))
            {
                screen.ShowCoinsNeededDialog();
            }
            else if (item is AvatarPartItem part)
            {
                screen.ShowConfirmPurchaseDialog(part);
            }
        }

        public virtual async Task<bool> ConfirmPurchasePart(AvatarPartItem part)
        {
            var (_, exception) = await coinsManager.ChargePartAsync(part.Id);
            if (exception != null)
            {
                log.Warn(exception, "Purchase of part {PartId} failed", part.Id);
                return false;
            }

            await avatarInfoManager.ClearAsync();
            return true;
        }

        /// <summary>
        /// Changed when another item than the initial one is chosen, or the colour was changed.
        /// </summary>
        protected virtual bool CheckChange() =>
            partColorChanged || (!string.IsNullOrEmpty(currentSelectedItemId) && currentSelectedItemId != initialPart?.Id);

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
            SaveChangesAsync().AsyncCall();
        }

        private async Task SaveChangesAsync()
        {
            if (!CheckChange())
            {
                messenger.PublishOnUIThread(new UserAvatarSetupChangedMessage(initialAvatarSetup, initialAvatarSetup,
                    UserAvatarSetupChangedMessage.Status.Skipped));
                return;
            }

            messenger.PublishOnUIThread(new UserAvatarSetupChangedMessage(localAvatarSetup, initialAvatarSetup,
                UserAvatarSetupChangedMessage.Status.Started));
            try
            {
                var newSetup = await userAvatarManager.SaveAndGetCurrentAvatarSetupAsync(builder => UpdateSetupModel(builder));
                messenger.PublishOnUIThread(new UserAvatarSetupChangedMessage(newSetup, initialAvatarSetup,
                    UserAvatarSetupChangedMessage.Status.Done));
            }
            catch (Exception e)
            {
                log.Error(e, "Saving the avatar setup failed");
                messenger.PublishOnUIThread(new UserAvatarSetupChangedMessage(localAvatarSetup, initialAvatarSetup,
                    UserAvatarSetupChangedMessage.Status.Failed));
            }
        }
    }
}
