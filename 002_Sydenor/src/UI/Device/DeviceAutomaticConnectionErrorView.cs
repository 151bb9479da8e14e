/*
 * Builds the failure page shown when automatic connection finds no usable device: an error
 * illustration, a message and a button that switches to manual selection. The three children form
 * one column centred horizontally, and the column starts at the vertical middle and grows
 * downward. The button click is passed on through SelectManuallyButtonAction, which the owning
 * screen sets.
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
using UnityEngine.UI;

namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionErrorView : UIView
    {
        /// <summary>
        /// One gap value is used both between image and label and between label and button.
        /// </summary>
        private const float VerticalSpace = 32;

        private UIImage image;
        private UILabel label;
        public UIButton SelectManuallyButton;

        public Action SelectManuallyButtonAction { get; set; }

        protected override void Initialize()
		{
			base.Initialize();

            this.GetAnalytics().GetViewTypeAnalyticEvent("DeviceAutomaticConnectionErrorView").SendAsync().AsyncCall();

            image = UIRect.Create<UIImage>(transform, "image");
            // The size is fixed at 200×200, and PreserveAspect fits the sprite inside that box
            // without stretching it.
            image.Size = new Vector2(200, 200);
            image.Sprite = Resources.Load<Sprite>("Images/Workouts/ilu-empty-state-error");
            image.PreserveAspect = true;

            label = LabelFactory.Create(transform, I18n.Other.Get("deviceAutoConnectErrorMessage"), 28, FontTypeFace.Proportional);
            label.name = "label";
            label.Font = Fonts.WorkSansBold;
            // Trimmed here once, so the label box matches the message text before LayoutChildren
            // centres it.
            label.TrimSize();

            SelectManuallyButton = ButtonFactory.CreateOnBoardingSecondary(transform, I18n.Other.Get("deviceAutoConnectButtonSelectManually"), "SelectManuallyButton");
            SelectManuallyButton.OnClick.AddListener(() =>
            {
                SelectManuallyButtonAction?.Invoke();
            });
            SelectManuallyButton.GetAnalytics().Init("AutoconnectUnsuccessful_SelectManually", "DeviceAutomaticConnectionErrorView_SelectManuallyButton");
		}
    
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

            image.CenterX = Width * 0.5f;
            // The image's bottom edge sits on the vertical middle; with Height 1000 the image
            // spans 300 to 500, the label starts at 532 and the button starts 32 below the label.
            image.Bottom = Height * 0.5f;

            label.Top = image.Bottom + VerticalSpace;
            label.CenterX = image.CenterX;

            SelectManuallyButton.Top = label.Bottom + VerticalSpace;
            SelectManuallyButton.CenterX = label.CenterX;
		}
	}
}
