/*
 * A cancellable dialog that shows an icon above a title and a message, plus buttons built from a
 * marketing view model. SetData removes earlier buttons and adds the secondary and primary
 * buttons, whose clicks call the SecondaryButton and PrimaryButton callbacks. It then fills the
 * text, picks the icon from Success and re-measures the dialog. Buttons with an analytics id
 * become DialogActionWithAnalytics, and CreateButton attaches that id; the close button gets its
 * own id. Size and layout reserve room for the icon at the top-left, above the title.
 */
using System;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Marketing
{
    public class IconMarketingDialog : Design3Dialog
    {
        private const string SuccessIconPath = "Images/Workouts/Icons/icon-info";
        private const string ErrorIconPath = "Images/Workouts/Icons/icon-error";
        
        protected UIImage icon;
        
        public Action<IconMarketingDialog> PrimaryButton { get; set; }
        public Action<IconMarketingDialog> SecondaryButton { get; set; }
        public IMarketingDialogViewModel ViewModel { get; private set; }
        /// <summary>
        /// This is read only inside SetData, so it must be set before SetData to affect the icon.
        /// Changing it later has no effect until SetData runs again.
        /// </summary>
        public bool Success { get; set; }
    
        protected override void Initialize()
        {
            base.Initialize();
            icon = UIRect.Create<UIImage>(transform, "icon");
            icon.Size = new Vector2(40f, 40f);
            SetCancellable();
        }

        /// <summary>
        /// A null model is ignored, and the previous content stays. ClearActions runs first, so
        /// calling SetData twice does not stack buttons. SetPreferredSize runs last, after
        /// everything that changes the size is in place.
        /// </summary>
        public virtual void SetData(IMarketingDialogViewModel model)
        {
            if (model == null)
                return;
            
            ClearActions();
            ViewModel = model;
            // The secondary button is added before the primary one, so it comes first in the order
            // the buttons are added.
            SetSecondaryButton(ViewModel.SecondaryButton);
            SetPrimaryButton(ViewModel.PrimaryButton);
            SetTitle(ViewModel.Title);
            SetMessage(ViewModel.Message);
            SetIcon();
            SetCloseButtonAnalytics(ViewModel.CloseButtonAnalyticsId);
            SetPreferredSize();
        }

        private void SetIcon()
        {
            icon.Sprite = Success ? 
                Resources.Load<Sprite>(SuccessIconPath) : 
                Resources.Load<Sprite>(ErrorIconPath);
            icon.Color = Success ? new Color(0.51f, 0.72f, 0.24f, 1f) : new Color(0.89f, 0.36f, 0.18f, 1f);
        }

        private void SetSecondaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null)
                return;
            
            // The lambda reads SecondaryButton at click time, so the callback may be assigned
            // after SetData. If it is null, the click does nothing here.
            AddButton(CreateDialogActionForButton(marketingButtonModel, () => { SecondaryButton?.Invoke(this); }));
        }

        private void SetPrimaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null)
                return;
            
            AddButton(CreateDialogActionForButton(marketingButtonModel, () => { PrimaryButton?.Invoke(this); }));
        }

        private void SetCloseButtonAnalytics(AnalyticsComponentButtonId analyticsId)
        {
            if (analyticsId == null)
                return;

            CloseButton.GetAnalytics().Init(analyticsId);
        }

        private void ClearActions()
        {
            // The button objects are destroyed and the list is emptied, so no entry is left
            // pointing at a destroyed object.
            Buttons.ForEach(x => Destroy(x.gameObject));
            Buttons.Clear();
        }
        
        protected override SimpleButton CreateButton(DialogAction action)
        {
            var button = base.CreateButton(action);
            if (action is DialogActionWithAnalytics analyticsAction)
            {
                button.GetAnalytics().Init(analyticsAction.AnalyticsButtonId);
            }
            return button;
        }
        
        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            // Adds the 40-pixel icon plus one spacing to the base height; with a spacing of 20,
            // for example, that is 60 more.
            Height += icon.Height + VerticalSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // When the icon is inactive, the base layout is kept unchanged.
            if (icon.Active)
            {
                icon.Top = Insets.top; 
                icon.Left = Insets.left;
                // The title and the message are pushed down in turn below the icon, matching the
                // extra height added in SetPreferredSize.
                titleLabel.Top = icon.Bottom + VerticalSpacing;
                messageLabel.Top = titleLabel.Bottom + VerticalSpacing;
            }
        }

        /// <summary>
        /// A null AnalyticsId selects a plain DialogAction, because DialogActionWithAnalytics would
        /// throw on a null id.
        /// </summary>
        private static DialogAction CreateDialogActionForButton(MarketingButtonViewModel buttonViewModel, Action action)
        {
            if (buttonViewModel.AnalyticsId == null)
            {
                return new DialogAction(buttonViewModel.Title, buttonViewModel.ActionStyle, action);
            }
            return new DialogActionWithAnalytics(buttonViewModel.Title, buttonViewModel.ActionStyle, buttonViewModel.AnalyticsId, action);
        }
    }
}
