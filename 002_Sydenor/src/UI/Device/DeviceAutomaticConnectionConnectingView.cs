/*
 * Builds the waiting page shown while an automatic device search runs: a background, a pulsing
 * circle animation, a trainer icon, a status label and a skip button. Initialize creates every
 * child once and sends a view analytics event, and LayoutChildren then positions them all from the
 * view's current size. The skip button does not act on its own; it forwards the click to
 * SelectManuallyButtonAction, which the owning screen assigns.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Training.Command;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using System;
using UnityEngine;

namespace Sydenor.UI.Device
{
	public class DeviceAutomaticConnectionConnectingView : UIView
    {
        private const string BackgroundImagePath = "Images/Design3/background";
        private const string AnimationController = "Images/Design3/PulsingAnimation/AnimationController";

        /// <summary>
        /// The 900-unit animation square and the 120-unit icon share one centre point, so the pulse
        /// spreads out around the icon.
        /// </summary>
        private const float AnimationSize = 900;
        private const float ImageSize = 120;

        private const float SkipButtonBottomInset = 80f;
        private const float ConnectingLabelImageMargin = 40f;

        private UINavigation navigation;

        private UIRawImage circleAnimation;

        private UILabel autoConnectingLabel;
        private UIRawImage image;
        private UIRawImage backgroundImage;
		
		/// <summary>
		/// Assigned by the owning screen after creation; the null-conditional invoke means a click
		/// before assignment does nothing.
		/// </summary>
		public Action SelectManuallyButtonAction { get; set; }
        /// <summary>
        /// Public so the desktop screen can register this button's component in its keyboard
        /// navigation graph.
        /// </summary>
        public SimpleButton SkipSearchButton;

        private AutoscanScreenController Controller { get; set; }
	
		protected override void Initialize()
		{
            base.Initialize();

            this.GetAnalytics().GetViewTypeAnalyticEvent("DeviceAutomaticConnectionConnectingView").SendAsync().AsyncCall();

            CreateBackgroundImage();

            circleAnimation = UIRect.Create<UIRawImage>(transform, "circleAnimation");
            circleAnimation.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(AnimationController);

            image = UIRect.Create<UIRawImage>(transform, "image");
            image.Texture = Resources.Load<Texture>("Images/Design3/ConnectScreen/icon-ride-trainer");

            autoConnectingLabel = LabelFactory.Design3.Create(transform, "autoConnectingLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, I18n.Get("AutoConnectScreenAutoConnecting"));
            SkipSearchButton = ButtonFactory.Design3.Create(transform, "SkipSearchButton", ButtonStyles.Tertiary.Large, I18n.Get("AutoConnectScreenSkip"), null, true, () =>
            {
                SelectManuallyButtonAction?.Invoke();
            });
            SkipSearchButton.GetAnalytics().Init("Autoconnecting_SkipAndSelectManually", "DeviceAutomaticConnectionConnectingView_SkipAndSelectManuallyButton");
        }
		
		protected override void LayoutChildren()
        {
            base.LayoutChildren();

            image.Size = new Vector2(ImageSize, ImageSize);
            image.Center = Size / 2f;


            // TrimSize runs before centring so CenterX uses the width of the actual text rather
            // than a stale width.
            autoConnectingLabel.TrimSize();
            autoConnectingLabel.CenterX = Width / 2f;
            // The label sits 40 units under the icon; with a 1080-high view the icon spans 480 to
            // 600, so the label top is 640.
            autoConnectingLabel.Top = image.Bottom + ConnectingLabelImageMargin;

            SkipSearchButton.SetPreferredWidth();

            SkipSearchButton.CenterX = Width / 2f;
            // Anchored from the bottom edge, so the button keeps an 80-unit inset whatever the
            // view height.
            SkipSearchButton.Bottom = Height - SkipButtonBottomInset;

            circleAnimation.Height = AnimationSize;
            circleAnimation.Width = AnimationSize;
            circleAnimation.Center = Size / 2f;
		}

        /// <summary>
        /// Virtual so subclasses can supply another background; SetAsFirstSibling moves it to the
        /// front of the child list, which Unity UI draws first, keeping it behind every other
        /// child.
        /// </summary>
        protected virtual void CreateBackgroundImage()
        {
            backgroundImage = UIRect.Create<UIRawImage>(transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);
            backgroundImage.SetAsFirstSibling();
        }
    }
}
