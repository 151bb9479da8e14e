/*
 * Shows the result of automatic device connection: the app logo, a headline and message, a card
 * with the connected device's name and a connected indicator, and a bottom bar offering manual
 * selection or continuing. An analytics event is sent when the view initializes. The two bottom
 * buttons call the public Action properties, which the owner can assign at any time; nothing
 * happens while they are null. SetDevice fills the card's name and requests a layout.
 * LayoutChildren places the texts to the left of the card on mobile, and stacks the texts and card
 * centred on other platforms.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Sys.RemoteAnalytics;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionConnectedView : UIView
    {
        /// <summary>
        /// Resource paths loaded with Resources.Load for the indicator icon, the logo and the card
        /// icon.
        /// </summary>
        private const string WifiIconPath = "Images/Design3/Devices/icon-wifi-3";
        private const string SydenorLogoPath = "Images/sydenorLogoSmall";
        private const string ConnectTrainerPath = "Images/Design3/ConnectScreen/icon-ride-trainer";
        
        private UIImageLabel connectedLabel;
        private UIView deviceBackground;
        private UILabel deviceLabel;
        private UILabel headlineLabel;
        private UIImage iconConnected;
        private UIImage logoImage;
        private UILabel messageLabel;

        private UIView bottomWrapper;
        private UILabel connectManuallyHint;

        public UIButton ConnectedContinueButton;
        public UIButton SelectManuallyButton;

        public Action ConnectedContinueButtonAction { get; set; }
        public Action SelectManuallyButtonAction { get; set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            // Sends the view event without waiting for it, so initialization does not block on
            // analytics.
            this.GetAnalytics().GetViewTypeAnalyticEvent(nameof(DeviceAutomaticConnectionConnectedView)).SendAsync().AsyncCall();

            // logo
            logoImage = UIRect.Create<UIImage>(transform, "logoImage");
            logoImage.Sprite = Resources.Load<Sprite>(SydenorLogoPath);
            logoImage.Size = new Vector2(238, 34);
            
            headlineLabel = LabelFactory.Design3.Create(transform, "headlineLabel",
                Common.Styles.LabelStyles.Display72, Colors.Design3.Text.Default,
                I18n.Get("DeviceAutoConnectConnectedHeadline").ToUpper());
            headlineLabel.Alignment = TextAnchor.MiddleLeft;

            messageLabel = LabelFactory.Design3.Create(transform, "messageLabel",
                Common.Styles.LabelStyles.Text32Bold, Colors.Design3.Text.Muted,
                I18n.Get("DeviceAutoConnectConnectedMessage"));
            messageLabel.Alignment = TextAnchor.MiddleLeft;

            deviceBackground = UIRect.Create<UIView>(transform, "deviceBackground");
            deviceBackground.BackgroundColor = Colors.Design3.Background.Subtle;

            // The icon and both card labels are children of deviceBackground, so their positions
            // in LayoutChildren are relative to the card.
            iconConnected = UIRect.Create<UIImage>(deviceBackground.transform, "logoImage");
            iconConnected.Sprite = Resources.Load<Sprite>(ConnectTrainerPath);
            iconConnected.PreserveAspect = true;
            iconConnected.Size = new Vector2(78, 78);
            iconConnected.Color = Colors.Design3.Icon.Inactive;

            deviceLabel = LabelFactory.Design3.Create(deviceBackground.transform, "deviceLabel",
                Common.Styles.LabelStyles.Text32Bold, Colors.Design3.Text.Default);

            connectedLabel = LabelFactory.Design3.CreateImageLabel(deviceBackground.transform, "connectedLabel",
                Common.Styles.LabelStyles.Text20,
                Colors.Design3.NonContextual.Eucalyptus.Default, I18n.Other.Get("deviceAutoConnectConnectedIndicator"),
                Resources.Load<Sprite>(WifiIconPath), new Vector2());
            connectedLabel.Image.Size = new Vector2(32, 32);
            connectedLabel.Image.Color = Colors.Design3.NonContextual.Eucalyptus.Default;


            bottomWrapper = UIRect.Create<UIView>(transform, "bottomWrapper");
            bottomWrapper.BackgroundColor = Colors.Design3.Background.Canvas;

            // Created under this view, not under bottomWrapper, so LayoutChildren offsets it by
            // the wrapper's Top and Left.
            connectManuallyHint = LabelFactory.Design3.Create(transform, "connectManuallyHint",
                Common.Styles.LabelStyles.Text20Bold, Colors.Design3.Text.Muted,
                I18n.Get("AutoscanConnectedWouldYou"));

            SelectManuallyButton = ButtonFactory.Design3.Create(transform, "SelectManuallyButton",
                Common.Styles.ButtonStyles.TextButton,
                I18n.Other.Get("autoscanCheckManualScanButton").ToUpper(), onClick: () => SelectManuallyButtonAction?.Invoke());
            SelectManuallyButton.GetAnalytics().Init("CongratulationsReadyToRide_SelectManually", "DeviceAutomaticConnectionConnectedView_SelectManuallyButton");
            ConnectedContinueButton = ButtonFactory.Design3.Create(transform, "ConnectedContinueButton",
                Common.Styles.ButtonStyles.Accent.Large,
                I18n.Get("DeviceAutoConnectButtonLetsStart"), onClick: () => ConnectedContinueButtonAction?.Invoke());
            ConnectedContinueButton.GetAnalytics().Init("CongratulationsReadyToRide_LetsBegin", "DeviceAutomaticConnectionConnectedView_ConnectedContinueButton");
        }

        /// <summary>
        /// Trims the label to the new name and flags a layout so the card's contents are centred
        /// again.
        /// </summary>
        public void SetDevice(string deviceName)
        {
            deviceLabel.Text = deviceName;
            deviceLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Returns all UI elements to their default position .
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            logoImage.Top = 59;
            logoImage.Left = 40;

            connectedLabel.TrimSize();
            deviceLabel.TrimSize();

            // device
            deviceBackground.Size = new Vector2(480, 366);
            
            // On mobile, the texts wrap at 720 and are left-aligned, and the card sits 60 from the
            // right edge, centred vertically.
            if (global::PeldaRia.UI.Util.Platform.IsMobile)
            {
                headlineLabel.TrimSize(720f);
                messageLabel.TrimSize(720f);
                
                headlineLabel.Left = 40;
                // Centres the headline, 24 gap and message as one block. For example, with Height
                // 1080, a 100-high headline and an 80-high message: (1080 − 204) / 2 = 438.
                headlineLabel.Top = (Height - (headlineLabel.Height + 24 + messageLabel.Height)) / 2f;
                messageLabel.Left = headlineLabel.Left;
                messageLabel.Top = headlineLabel.Bottom + 24;

                deviceBackground.Right = Width - 60;
                deviceBackground.CenterY = Height / 2f;
            }
            else
            {
                // On other platforms, the texts keep their natural width and everything is stacked
                // centred: logo, then 40, headline, 24, message, 56, card.
                headlineLabel.TrimSize();
                messageLabel.TrimSize();
                connectedLabel.TrimSize();

                headlineLabel.CenterX = Width / 2f;
                headlineLabel.Top = logoImage.Bottom + 40;

                messageLabel.CenterX = Width / 2f;
                messageLabel.Top = headlineLabel.Bottom + 24;

                deviceBackground.CenterX = Width / 2f;
                deviceBackground.Top = messageLabel.Bottom + 56;
            }
            
            // Positions are relative to the card: the icon's top is chosen from the card height of
            // 366 minus the heights of the icon and the two labels, halved.
            iconConnected.CenterX = deviceBackground.Width / 2f;
            iconConnected.Top =
                (deviceBackground.Height - (iconConnected.Height + deviceLabel.Height + connectedLabel.Height)) / 2f;
            
            deviceLabel.CenterX = deviceBackground.Width / 2f;
            deviceLabel.Top = iconConnected.Bottom + 40;
            
            connectedLabel.Top = deviceLabel.Bottom + 16;
            connectedLabel.CenterX = deviceBackground.Width / 2f;
            
            // bottom
            bottomWrapper.Width = Width - 80;
            bottomWrapper.Left = 40;
            bottomWrapper.Height = 136;
            bottomWrapper.Bottom = Height - 40;
            
            connectManuallyHint.TrimSize();
            // Centres the hint and the manual-selection button as one block inside the bar's
            // height, with the button directly under the hint.
            connectManuallyHint.Top = bottomWrapper.Top +
                                      (bottomWrapper.Height - (connectManuallyHint.Height + SelectManuallyButton.Height)) /
                                      2f;
            connectManuallyHint.Left = bottomWrapper.Left + 40;
            
            SelectManuallyButton.Top = connectManuallyHint.Bottom;
            SelectManuallyButton.Left = connectManuallyHint.Left;
            
            // The continue button is centred vertically in the bar, 40 in from its right end.
            ConnectedContinueButton.CenterY = bottomWrapper.CenterY;
            ConnectedContinueButton.Right = bottomWrapper.Right - 40;
        }
    }
}
