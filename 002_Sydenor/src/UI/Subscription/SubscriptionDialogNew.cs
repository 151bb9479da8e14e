/*
 * Shows a subscription offer with a purchase button priced from the first in-app plan, plus
 * terms-of-use and privacy buttons. For a paused subscription it instead shows either a resume
 * button or, when AppConfig.TvOsOrEditorTvOs is set, a panel with a QR code and the resume link.
 * Initialize creates every child. Set then decides, from the user's subscription state, which of
 * the purchase button, resume button and QR panel is active. That choice drives SetPreferredSize,
 * LayoutChildren and UpdateNavigation. Every callback receives the dialog itself.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Utils;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using System;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Subscription
{
    public class SubscriptionDialogNew : Design3Dialog
    {
        private IUserSubscriptionManager userSubscriptionManager;

        public Action<SubscriptionDialogNew> PurchaseAction { get; set; }
        public Action<SubscriptionDialogNew> TermsOfUseAction { get; set; }
        public Action<SubscriptionDialogNew> PrivacyPolicyAction { get; set; }

        private SimpleButton purchaseButton;
        private SimpleButton termsButton;
        private SimpleButton privacyButton;
        private SimpleButton renewButton;

        private UIView qrView;
        private UIRawImageView qrCodeImage;
        private UILabel renewTitleLabel;
        private UILabel renewLinkLabel;

        protected override void Awake()
        {
            base.Awake();

            // Initialize reads the plans from this manager, and Set reads the subscription state
            // from it.
            userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Other.Get("subscriptionDialogTitle").ToUpper());

            // Only the first plan is used. With no plans, the label falls back to a text without a
            // price. A plan with Price 9.99 and CurrencyCode "USD" passes "9.99 USD" as the price
            // argument.
            var subscriptionPlan = userSubscriptionManager.InAppSubscriptionPlans.FirstOrDefault();

            var purchaseText = subscriptionPlan == null
                ? I18n.Dashboard.Get("subscribeDialogText")
                : I18n.Dashboard.Get("subscribeForPriceDialogText",
                    $"{subscriptionPlan.Price} {subscriptionPlan.CurrencyCode}");

            // The lambda reads PurchaseAction at click time, so Set can assign it later, and a
            // null value makes the click do nothing.
            var dialogAction = new DialogAction(purchaseText, DialogActionStyle.Default, () => PurchaseAction?.Invoke(this), "purchase");

            purchaseButton = AddButton(dialogAction);

            termsButton = ButtonFactory.Design3.Create(transform, "termsButton",
                ButtonStyles.Tertiary.Large.With(layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconRightOfText)),
                I18n.Other.Get("termsOfUseLabel"),
                UnityEngine.Resources.Load<Sprite>("Images/Design3/Dialogs/icon-new-window"),
                true,
                () => TermsOfUseAction?.Invoke(this));

            privacyButton = ButtonFactory.Design3.Create(transform, "privacyButton",
                ButtonStyles.Tertiary.Large.With(layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconRightOfText)),
                I18n.Other.Get("privacyPolicyLabel"),
                UnityEngine.Resources.Load<Sprite>("Images/Design3/Dialogs/icon-new-window"),
                true,
                () => PrivacyPolicyAction?.Invoke(this));

            // Unlike the other buttons, the resume button gets no click action here. Set attaches
            // one only in the paused branch that is not tvOS.
            renewButton = ButtonFactory.Design3.Create(transform, "renewButton",
                ButtonStyles.Accent.Large.With(layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconRightOfText)),
                I18n.Get("ResumeSubscriptionTitle"),
                UnityEngine.Resources.Load<Sprite>("Images/Design3/Dialogs/icon-new-window"));

            qrView = UIRect.Create<UIView>(transform);
            qrView.name = "qrView";
            qrView.Size = new Vector2(960, 440);
            qrView.BackgroundColor = Colors.Design3.Background.Default;

            qrCodeImage = UIRect.Create<UIRawImageView>(qrView.transform);
            qrCodeImage.Size = new Vector2(364, 364);

            renewTitleLabel = LabelFactory.Design3.Create(qrView.transform, "renewTitleLabel", LabelStyles.Title32ExtraBold, Colors.Design3.Text.Default, I18n.Get("ResumeSubscriptionTitle"));

            // The link text stays empty until Set fills it with the resume URL.
            renewLinkLabel = LabelFactory.Design3.Create(qrView.transform, "renewLinkLabel", LabelStyles.Text24, Colors.Design3.Text.Muted, null);

            SetCancellable();
        }

        public void Set(
            Action<SubscriptionDialogNew> buyAction,
            Action<SubscriptionDialogNew> renewAction,
            Uri renewUrl)
        {
            // In the paused branch the purchase button is hidden and PurchaseAction is left
            // unchanged.
            if (userSubscriptionManager.UserSubscription.IsPaused)
            {
                SetMessage(I18n.Get("ResumeSubscriptionMessage"));
                purchaseButton.Active = false;
                if (AppConfig.TvOsOrEditorTvOs)
                {
                    // renewUrl is dereferenced only on this path, so a null URL throws a
                    // NullReferenceException here but is ignored elsewhere.
                    renewLinkLabel.Text = I18n.Get("QRDialogMessage",
                        renewUrl.ToString());

                    qrCodeImage.Texture = QRCodeUtils.GetQRTexture(renewUrl.ToString());

                    qrView.Active = true;
                    renewButton.Active = false;
                }
                else
                {
                    qrView.Active = false;
                    renewButton.Active = true;
                    renewButton.Action = () => renewAction?.Invoke(this);
                }
            }
            else
            {
                // In the not-paused branch renewAction and renewUrl are unused, and buyAction
                // replaces any earlier PurchaseAction.
                SetMessage(I18n.Get("BuySubscriptionMessage"));
                renewButton.Active = false;
                qrView.Active = false;
                purchaseButton.Active = true;
                PurchaseAction = buyAction;
            }
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();

            // The width is the largest of three values: the base width, the terms and privacy row
            // with its spacing and side insets, and the QR panel plus insets when the panel is
            // shown.
            Width = Mathf.Max(Width, termsButton.Width + privacyButton.Width + ButtonSpacing + Insets.leftRight, qrView.Active ? qrView.Width + Insets.leftRight : 0);
            // The height grows by the link row, plus the QR panel and the resume button when each
            // is active, with one VerticalSpacing gap for each added element.
            Height += termsButton.Height + VerticalSpacing + (qrView.Active ? qrView.Height + VerticalSpacing : 0) + (renewButton.Active ? renewButton.Height + VerticalSpacing : 0);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            termsButton.Left = 0;
            termsButton.Bottom = Height - Insets.bottom;

            privacyButton.Left = 0;
            privacyButton.Bottom = Height - Insets.bottom;

            // The leftover width is split evenly on both sides to center the terms and privacy
            // pair. For example, with Width 1000, terms 200, privacy 240 and ButtonSpacing 20:
            // spacing is 540, terms starts at 270, privacy starts at 490 and ends at 730, leaving
            // 270 on the right.
            var spacing = Width - termsButton.Width - privacyButton.Width - ButtonSpacing;
            termsButton.Left = spacing / 2;
            privacyButton.Left = termsButton.Right + ButtonSpacing;

            if (qrView.Active)
            {
                qrView.CenterX = Width / 2;
                // The QR panel sits directly above the terms and privacy row.
                qrView.Bottom = termsButton.Top - VerticalSpacing;

                // The labels are children of qrView, so these coordinates are relative to the
                // panel. Both are limited to 472 wide and start at x 452, to the right of the
                // 364-wide QR image.
                renewTitleLabel.TrimSize(472);
                renewLinkLabel.TrimSize(472);

                // The title, an 8-unit gap and the link form one block that is centered vertically
                // in the 440-high panel. A 40-high title and a 60-high link give a total of 108,
                // so the title's top is (440 - 108) / 2 = 166.
                var totalHeight = renewLinkLabel.Height + renewTitleLabel.Height + 8;

                renewTitleLabel.Top = (qrView.Height - totalHeight) / 2;
                renewTitleLabel.Left = 452;

                renewLinkLabel.Top = renewTitleLabel.Bottom + 8;
                renewLinkLabel.Left = renewTitleLabel.Left;

                qrCodeImage.CenterY = qrView.Height / 2;
                qrCodeImage.Left = Insets.left;
            }

            if (purchaseButton.Active)
            {
                // Purchase and resume share the slot above the terms and privacy row. After Set,
                // at most one of them is active.
                purchaseButton.Width = Width - Insets.leftRight;
                purchaseButton.Left = Insets.left;
                purchaseButton.Bottom = termsButton.Top - VerticalSpacing;
            }

            if (renewButton.Active)
            {
                renewButton.Width = Width - Insets.leftRight;
                renewButton.Left = Insets.left;
                renewButton.Bottom = termsButton.Top - VerticalSpacing;
            }
        }

        public override void UpdateNavigation(UINavigation navigation)
        {
            // Nodes are added only for active buttons. Down from close goes to the first present
            // of purchase, resume and privacy, and terms is reached only sideways from privacy.
            var closeNode = navigation.Add(CloseButton.ButtonComponent);
            var purchaseNode = purchaseButton.Active ? navigation.Add(purchaseButton.ButtonComponent) : null;
            var renewNode = renewButton.Active ? navigation.Add(renewButton.ButtonComponent) : null;
            var termsNode = navigation.Add(termsButton.ButtonComponent);
            var privacyNode = navigation.Add(privacyButton.ButtonComponent);

            closeNode.Down(purchaseNode ?? renewNode ?? privacyNode);
            purchaseNode?.Up(closeNode)?.Down(privacyNode);
            renewNode?.Up(closeNode)?.Down(privacyNode);
            termsNode.Up(purchaseNode ?? renewNode ?? closeNode).Right(privacyNode);
            privacyNode.Up(purchaseNode ?? renewNode ?? closeNode).Left(termsNode);

            // The topology is updated only after all links are set, with focus starting on close.
            navigation.Default = closeNode;
            navigation.UpdateTopology();
        }
    }
}
