/*
 * Builds the reverse trial overlay screen. It has a full-size background and a centred primary
 * title and description. Below them is a wrapper box that holds a QR code on the left and, on the
 * right, a secondary title, a description and a call-to-action button. A close button sits under
 * the box. Awake attaches a ReverseTrialScreenController, which fills the content through SetData,
 * SetSecondaryData, LoadSubscriptionStage and OnSubscriptionSuccess. Each of these sets
 * NeedsLayoutChildren, and LayoutChildren stacks every element relative to the one placed before
 * it. Create returns the mobile subclass on mobile platforms.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;
using System;
using UnityEngine;

namespace Sydenor.UI.ReverseTrial
{
    public class ReverseTrialScreenBase : OverlayScreenWithNavigation, IScaling<DashboardScaling>
    {
        protected const string BackgroundImagePath = "Images/Backgrounds/screen-background-half_res";
        protected const string BackgroundWrapperImagePath = "Images/Backgrounds/background-dialog";

        protected UIRawImage backgroundImage;

        protected UILabel primaryTitleLabel;
        protected UILabel primaryDescLabel;

        protected UIRawImage backgroundWrapper;
        protected UIRawImage qrCodeImage;
        protected UILabel secondaryTitleLabel;
        protected UILabel secondaryDescLabel;
        protected SimpleButton ctaButton;

        protected SimpleButton closeButton;

        /// <summary>
        /// Sets the vertical gap above the wrapper box and the gap between the box and the close
        /// button; the mobile subclass shrinks it.
        /// </summary>
        protected virtual float Margin => 109f;
        protected virtual float PrimaryTopMargin => 24f;

        /// <summary>
        /// Initialize binds ctaButton to methods of Controller, so Controller must already be
        /// assigned by Awake when Initialize runs.
        /// </summary>
        public ReverseTrialScreenController Controller { get; private set; }

        /// <summary>
        /// Raised by the close button, after the screen has been closed.
        /// </summary>
        public event Action EndTrainingClicked;

        protected override void Awake()
        {
            base.Awake();
            // The controller lives on the same GameObject and finds this screen again with
            // GetComponent in its own Awake.
            Controller = AddComponent<ReverseTrialScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            backgroundImage = UIRect.Create<UIRawImage>(transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);
            backgroundImage.Alpha = 0.96f;

            primaryTitleLabel = LabelFactory.Design3.Create(transform, "primaryTitleLabel", LabelStyles.Display60, Colors.Design3.Text.Default);
            primaryTitleLabel.Alignment = TextAnchor.MiddleCenter;
            primaryDescLabel = LabelFactory.Design3.Create(transform, "primaryDescLabel", LabelStyles.Text28Bold, Colors.Design3.Text.Default);
            primaryDescLabel.Alignment = TextAnchor.MiddleCenter;

            backgroundWrapper = UIRect.Create<UIRawImage>(transform);
            backgroundWrapper.name = "backgroundWrapper";
            backgroundWrapper.Texture = Resources.Load<Texture>(BackgroundWrapperImagePath);
            // The QR code, the secondary labels and ctaButton are children of backgroundWrapper,
            // so LayoutChildren positions them in the wrapper's coordinates.
            qrCodeImage = UIRect.Create<UIRawImage>(backgroundWrapper.transform);
            qrCodeImage.name = "qrCodeImage";
            secondaryTitleLabel = LabelFactory.Design3.Create(backgroundWrapper.transform, "secondaryTitleLabel", LabelStyles.Text32ExtraBold, Colors.Design3.Text.Default, I18n.Get("ReverseTrialSecTitle"));
            secondaryTitleLabel.Alignment = TextAnchor.MiddleLeft;
            secondaryDescLabel = LabelFactory.Design3.Create(backgroundWrapper.transform, "secondaryDescLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Muted, I18n.Get("ReverseTrialSecDesc"));
            secondaryDescLabel.Alignment = TextAnchor.MiddleLeft;
            // On desktop the button reads as a call to action and opens the account portal.
            // Elsewhere it reads as an "already paid" prompt and refreshes the subscription.
            ctaButton = ButtonFactory.Design3.Create(backgroundWrapper.transform, "ctaButton", ButtonStyles.Accent.XLarge, (Platform.IsDesktop ? I18n.Get("ReverseTrialCallToAction") : I18n.Get("ReverseTrialAlreadyPaid")).ToUpper(), null, true);
            ctaButton.Action = (Platform.IsDesktop ? new Action(Controller.OnMyAccountButtonClick) : new Action(Controller.RefreshSubscriptionButtonClick));

            // The close button starts with no text; the controller supplies its title through
            // SetData in Start.
            closeButton = ButtonFactory.Design3.Create(transform, "closeButton", ButtonStyles.Tertiary.Large, null, null, true, EndTraining);
        }

        /// <summary>
        /// Try again hides the dialog and resends the distance. The controller shows this dialog
        /// again if the send fails, so the user can retry until it succeeds or until they cancel.
        /// </summary>
        public void ShowResendRiddenDistanceDialog()
        {
            Design3Dialog dialog = UIRect.Create<Design3Dialog>();
            dialog.SetTitle(I18n.Get("ErrorInternetConnection"));
            dialog.AddButton(new DialogAction(I18n.General.Get("tryAgainButton"), DialogActionStyle.Default, delegate
            {
                HideDialog(dialog);

                Controller.TrySendDistanceRidden().AsyncCall();
            }, "tryAgainButton"));
            dialog.AddCancelButton(I18n.Get("RatingCancel"), delegate
            {
                HideDialog(dialog);
            });
            ShowDialog(dialog);
        }

        protected override void InnerNavigation(UINavigation navigation)
        {
            // Only two navigable nodes exist. Every direction from one leads to the other, and the
            // call-to-action button is focused first.
            Node subscribeButtonNode = navigation.Add(ctaButton.ButtonComponent);
            Node closeButtonNode = navigation.Add(closeButton.ButtonComponent);

            navigation.Default = subscribeButtonNode;
            subscribeButtonNode.Down(closeButtonNode).Up(closeButtonNode).Left(closeButtonNode).Right(closeButtonNode);
            closeButtonNode.Down(subscribeButtonNode).Up(subscribeButtonNode).Left(subscribeButtonNode).Right(subscribeButtonNode);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Background
            backgroundImage.Size = Size;

            // Primary
            primaryTitleLabel.TrimSize();
            // The description wraps at 80% of the screen width, while the title keeps its natural
            // width.
            primaryDescLabel.TrimSize(Width * 0.8f);

            primaryTitleLabel.Top = 80f;
            primaryTitleLabel.CenterX = Width / 2f;
            primaryDescLabel.Top = primaryTitleLabel.Bottom + PrimaryTopMargin;
            primaryDescLabel.CenterX = Width / 2f;

            // LoadSubscriptionStage hides the description, and the wrapper box then hangs from the
            // title instead.
            float backWrapperTopPosition = primaryDescLabel.Active ? primaryDescLabel.Bottom : primaryTitleLabel.Bottom;

            // Background wrapper
            backgroundWrapper.Top = backWrapperTopPosition + Margin;
            // The wrapper is half the screen width and 45% of its height, centred horizontally.
            backgroundWrapper.Size = new Vector2(Width / 2, Height * 0.45f);
            backgroundWrapper.CenterX = Width / 2f;

            // Image
            float qrCodeImageSize = Mathf.Min(backgroundWrapper.Width * 0.45f, backgroundWrapper.Height * 0.9f);
            qrCodeImage.Size = new Vector2(qrCodeImageSize, qrCodeImageSize);
            // Centres the code inside the left half of the wrapper. With an 800-wide wrapper and a
            // 360 code, Left = (400 − 360) / 2 = 20.
            qrCodeImage.Left = (backgroundWrapper.Width / 2 - qrCodeImageSize) / 2;
            qrCodeImage.CenterY = backgroundWrapper.Height / 2;

            // Secondary
            float secondaryMaxWidth = backgroundWrapper.Size.x / 2 - 48;
            if (!qrCodeImage.Active)   
                secondaryMaxWidth = backgroundWrapper.Size.x - 48;

            secondaryTitleLabel.TrimSize(secondaryMaxWidth);
            secondaryDescLabel.TrimSize(secondaryMaxWidth);

            // The button's height and the 40 gap above it count toward the stack only while the
            // button is active.
            float ctaButtonHeight = ctaButton.Active ? ctaButton.Height + 40 : 0;
            // Centres the title, 16 gap, description and button block vertically. For a wrapper
            // height of 400, a title of 40, a description of 60 and a button of 80:
            // ctaButtonHeight = 120, so Top = (400 − 236) / 2 = 82.
            secondaryTitleLabel.Top = (backgroundWrapper.Height - (secondaryTitleLabel.Height + secondaryDescLabel.Height + ctaButtonHeight + 16)) / 2;
            // The text starts at the wrapper's midpoint, beside the QR code. Without a QR code,
            // each of the three elements is centred horizontally instead.
            secondaryTitleLabel.Left = backgroundWrapper.Width / 2;
            if (!qrCodeImage.Active)
                secondaryTitleLabel.CenterX = backgroundWrapper.Width / 2;
            secondaryDescLabel.Top = secondaryTitleLabel.Bottom + 16;
            secondaryDescLabel.Left = secondaryTitleLabel.Left;
            if (!qrCodeImage.Active)
                secondaryDescLabel.CenterX = secondaryTitleLabel.CenterX;
            ctaButton.Top = secondaryDescLabel.Bottom + 40;
            ctaButton.Left = secondaryDescLabel.Left;
            if (!qrCodeImage.Active)
                ctaButton.CenterX = secondaryDescLabel.CenterX;

            // Close button
            closeButton.Top = backgroundWrapper.Bottom + Margin;
            closeButton.CenterX = Width / 2f;
        }

        private void EndTraining()
        {
            // The screen closes before listeners hear EndTrainingClicked.
            Close();

            EndTrainingClicked?.Invoke();
        }

        /// <summary>
        /// A null argument leaves its element untouched, so callers can update only some parts.
        /// Start, for example, passes only the QR URL and the close title.
        /// </summary>
        public void SetData(string title = null, string desc = null, string qrCodeUrl = null, string close = null)
        {
            if (title is not null)
            {
                primaryTitleLabel.Text = title;
                primaryTitleLabel.TrimSize();
            }
            if (desc is not null)
            {
                primaryDescLabel.Text = desc;
                primaryDescLabel.TrimSize(Width * 0.8f);
            }
            if (qrCodeUrl is not null)
            {
                // The QR code texture is generated from the URL string itself.
                qrCodeImage.Texture = QRCodeUtils.GetQRTexture(qrCodeUrl);
            }
            if (close is not null)
            {
                closeButton.Text = close;
                closeButton.SetPreferredSize();
            }
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The labels are trimmed here without a width limit; LayoutChildren trims them again to
        /// the column width.
        /// </summary>
        public void SetSecondaryData(string secondaryTitle, string secondaryDesc)
        {
            secondaryTitleLabel.Text = secondaryTitle;
            secondaryTitleLabel.TrimSize();
            secondaryDescLabel.Text = secondaryDesc;
            secondaryDescLabel.TrimSize();
            NeedsLayoutChildren= true;
        }

        /// <summary>
        /// Hiding the QR code and the description changes the layout. The text column widens to the
        /// full wrapper, the secondary elements are centred, and the wrapper moves up under the
        /// title. The button becomes a secondary-style refresh action.
        /// </summary>
        public void LoadSubscriptionStage()
        {
            qrCodeImage.Active = false;
            primaryDescLabel.Active = false;

            primaryTitleLabel.Text = I18n.Get("ReverseTrialSubscriptionTitle");
            primaryTitleLabel.TrimSize();

            secondaryTitleLabel.Text = I18n.Get("ReverseTrialSubscriptionNeedConfirm");
            secondaryTitleLabel.Alignment = TextAnchor.MiddleCenter;
            secondaryTitleLabel.TrimSize();

            secondaryDescLabel.Text = I18n.Get("ReverseTrialSubscriptionVisit");
            secondaryDescLabel.Alignment = TextAnchor.MiddleCenter;
            secondaryDescLabel.TrimSize();

            ButtonFactory.Design3.Style(ctaButton, ButtonStyles.Secondary.XLarge);
            ctaButton.Text = I18n.Get("ReverseTrialSubscriptionRefresh").ToUpper();
            ctaButton.Action = Controller.RefreshSubscriptionButtonClick;
            ctaButton.SetPreferredSize();

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The controller calls this right after LoadSubscriptionStage. The button now closes the
        /// screen, ending the flow.
        /// </summary>
        public void OnSubscriptionSuccess()
        {
            secondaryTitleLabel.Text = I18n.Get("ReverseTrialSubscriptionAllSet");
            secondaryTitleLabel.TrimSize();

            secondaryDescLabel.Text = I18n.Get("ReverseTrialSubscriptionSuccess");
            secondaryDescLabel.TrimSize(backgroundWrapper.Width * 0.8f);

            ButtonFactory.Design3.Style(ctaButton, ButtonStyles.Accent.XLarge);
            ctaButton.Text = I18n.Get("ReverseTrialContinueRiding").ToUpper();
            ctaButton.Action = Close;
            ctaButton.SetPreferredSize();

            NeedsLayoutChildren = true; 
        }

        public static ReverseTrialScreenBase Create()
        {
            // Any platform that is not mobile gets the base layout, and mobile gets
            // ReverseTrialScreenMobile.
            if (!Platform.IsMobile)
                return UIRect.Create<ReverseTrialScreenBase>();

            return UIRect.Create<ReverseTrialScreenMobile>();
        }
    }
}
