/*
 * Base class for marketing dialogs that shows a title, a message, an optional masked image and
 * buttons on the Design3 dialog. It can be filled in two ways: from a marketing view model, whose
 * buttons call the assignable PrimaryButton and SecondaryButton actions, or from a notification
 * pop-up, whose buttons run their own async actions and then close the dialog or show an error
 * toast. Both ways first destroy the existing buttons and set analytics ids on the buttons and the
 * close button. The desktop and mobile subclasses size the dialog and place the image.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using PeldaRia.Utils;
using UnityEngine;
using Dialogs = PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Common.Dialog.Marketing
{
    public abstract class MarketingDialogBase : Design3Dialog
    {
        private const string MaskPath = "Images/Design3/dialog-mask";

        #region Ui Views

        protected UIMaskedCachedRawImageView imageView;

        #endregion

        #region UIRect

        /// <summary>
        /// Marketing dialogs use a dedicated overlay colour instead of the default one.
        /// </summary>
        public override Color? CustomOverlayColor => Colors.Design3.Background.OverlayDialog;

        #endregion

        #region Properties

        public Action<MarketingDialogBase> PrimaryButton { get; set; }

        public Action<MarketingDialogBase> SecondaryButton { get; set; }
        
        public IMarketingDialogViewModel ViewModel { get; private set; }
        
        /// <summary>
        /// True only while the image view exists and is active; subclasses read this to decide
        /// whether to make room for the image.
        /// </summary>
        protected bool HasImage => imageView != null && imageView.Active;

        #endregion

        protected override void Initialize()
        {
            base.Initialize();

            DefaultWidth = 960f;
            BackgroundColor = Colors.Clear;

            // LoadRawImage and the mask texture are set once here, so every URL later given to
            // SetImage is drawn through the same dialog mask.
            imageView = Create<UIMaskedCachedRawImageView>(transform, "imageView");
            imageView.LoadRawImage = true;
            imageView.MaskTexture = Resources.Load<Texture2D>(MaskPath);
            // Makes the dialog cancellable, so cancel and the close button go through
            // CancelAction.
            SetCancellable();
        }

        public void SetData(IMarketingDialogViewModel model)
        {
            if (model == null)
                return;

            // Clearing first stops buttons from piling up when the same dialog instance is filled
            // more than once.
            ClearActions();
            ViewModel = model;
            // The secondary button is added before the primary one, so it comes first in the
            // button list.
            SetSecondaryButton(ViewModel.SecondaryButton);
            SetPrimaryButton(ViewModel.PrimaryButton);
            SetTitle(ViewModel.Title);
            SetMessage(ViewModel.Message);
            SetImage(ViewModel.ImageUrl);
            SetCloseButtonAnalytics(ViewModel.CloseButtonAnalyticsId);
        }

        /// <summary>
        /// This path does not set ViewModel, so ViewModel still holds whatever SetData last stored.
        /// </summary>
        public void SetPopUpData(UI.Notification.PopUp.PopUpViewModel popUp)
        {
            if (popUp == null)
                return;

            ClearActions();
            SetTitle(popUp.Title);
            SetMessage(popUp.SubTitle);
            SetImage(popUp.ImageUrl);
            if (popUp.PrimaryButton != null)
                SetButton(popUp.PrimaryButton, popUp.NotificationId, ButtonStyles.Accent.Large);
            if (popUp.SecondaryButton != null)
                SetButton(popUp.SecondaryButton, popUp.NotificationId, ButtonStyles.Tertiary.Large);
            SetCloseButtonAnalytics(new AnalyticsComponentButtonId($"notificationPopUp/{popUp.NotificationId}/close",
                $"notificationPopUp/{popUp.NotificationId}/close"));
        }

        private void SetImage(string url)
        {
            // An empty URL hides the image; Hidden is a separate flag from Active, which HasImage
            // checks.
            if (url.IsNullOrEmpty())
            {
                imageView.Hidden = true;
                return;
            }

            imageView.Active = true;
            imageView.Url = url;

            // An image that is already loaded stays active, and no Loaded handler is attached.
            if (imageView.IsLoaded)
                return;

            // Hide, will show when image is loaded
            imageView.Active = false;
            // When the download finishes, the image is shown again and the dialog is resized and
            // laid out to make room for it.
            imageView.Loaded = () =>
            {
                // Show
                imageView.Active = true;
                SetPreferredSize();
                NeedsLayoutChildren = true;
            };
        }

        private void SetSecondaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null)
                return;

            // The lambda reads SecondaryButton when it is clicked, so an action assigned after
            // SetData, as the processor does, is the one that runs.
            AddButton(CreateDialogActionForButton(marketingButtonModel, () => SecondaryButton?.Invoke(this)));
        }

        private void SetPrimaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null)
                return;

            AddButton(CreateDialogActionForButton(marketingButtonModel, () => PrimaryButton?.Invoke(this)));
        }

        private void SetButton(UI.Notification.PopUp.PopUpButtonViewModel buttonViewModel, string notificationId, Styles.ButtonStyle style)
        {
            SimpleButton simpleButton = AddButton(buttonViewModel.Text, async () =>
            {
                // A button without an action counts as done; otherwise the awaited result decides
                // whether the dialog closes.
                bool isClosedAfterAction =
                    buttonViewModel.Action == null || await buttonViewModel.Action.Invoke();

                if (isClosedAfterAction)
                    CancelAction?.Invoke();
                else
                    (new Toast(I18n.General.Get("oopsTryAgainError"), ToastStyle.Error)).Show(null, true);
            }, style.With(layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconRightOfText)),
                iconUrl: buttonViewModel.IconUrl);

            // For example, notification id "42" and impression "primary" give
            // "notificationPopUp/42/primary"; the same string is used as both ids.
            string anaId = $"notificationPopUp/{notificationId}/{buttonViewModel.Impression}";
            simpleButton.GetAnalytics().Init(new AnalyticsComponentButtonId(anaId, anaId));
        }

        private void SetCloseButtonAnalytics(AnalyticsComponentButtonId analyticsId)
        {
            // A view model with no close analytics id leaves the close button's analytics
            // unchanged.
            if (analyticsId == null)
                return;

            CloseButton.GetAnalytics().Init(analyticsId);
        }

        private void ClearActions()
        {
            // Destroy only removes the game objects, so the list is also cleared to drop the
            // references.
            Buttons.ForEach(x => Destroy(x.gameObject));
            Buttons.Clear();
        }

        #region MLDialog

        protected override SimpleButton CreateButton(Dialogs.DialogAction action)
        {
            // Style 0 maps to the accent button, and every other style maps to the tertiary one.
            var buttonStyle = action.Style == 0
                ? ButtonStyles.Accent.Large
                : ButtonStyles.Tertiary.Large;

            var button = ButtonFactory.Design3.Create(transform,
                $"{action.Name}Button",
                buttonStyle,
                action.Title,
                onClick: () => action.Action());

            // Analytics are set up only for actions created with an analytics id.
            if (action is DialogActionWithAnalytics actionWithAnalytics)
            {
                button.GetAnalytics().Init(actionWithAnalytics.AnalyticsButtonId);
            }

            return button;
        }

        #endregion

        #region Private Methods

        private static Dialogs.DialogAction CreateDialogActionForButton(MarketingButtonViewModel buttonViewModel, Action action)
        {
            // The plain action is named "action", so CreateButton names its button "actionButton".
            if (buttonViewModel.AnalyticsId == null)
            {
                return new Dialogs.DialogAction(buttonViewModel.Title, buttonViewModel.ActionStyle, action, "action");
            }
            else
            {
                return new DialogActionWithAnalytics(buttonViewModel.Title, buttonViewModel.ActionStyle, buttonViewModel.AnalyticsId, action);
            }
        }

        #endregion
    }
}
