/*
 * Screen that shows progress text for calibrating a connected device, under a title bar with a
 * close button. Awake attaches the CalibrationScreenController, which owns the device and the
 * calibration run. While calibration is active, the controller pushes text into the centered
 * status label through SetStatus every frame. Escape and the title's close button both close the
 * screen.
 */
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using UnityEngine;
using PeldaRia.Utils;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Device {
    public class CalibrationScreen : BaseScreen {
        private const int TitleHeight = 99;
        public CalibrationScreenController Controller { get; private set; }

        DevicesTitleView titleView;
        UILabel calibrationStatusLabel;

        protected override void Awake() {
            base.Awake();
            this.Controller = AddComponent<CalibrationScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();

            CloseOnEscape = true;
            
            titleView = UIRect.Create<DevicesTitleView>(transform, nameof(titleView));
            titleView.SetTitle(I18n.Settings.Get("devicesCalibrationScreenTitle"));
            titleView.CloseButtonAction = Close;
            // The title spans the full screen width, set in LayoutChildren.
            titleView.Height = TitleHeight;

            calibrationStatusLabel = LabelFactory.Create(transform, 19, Sydenor.UI.Common.Consts.FontTypeFace.Proportional);
            calibrationStatusLabel.name = nameof(calibrationStatusLabel);
            calibrationStatusLabel.Width = 500;
            calibrationStatusLabel.Height = 200;
            calibrationStatusLabel.Color = Sydenor.UI.Common.Consts.Colors.Black;
            calibrationStatusLabel.Alignment = TextAnchor.MiddleCenter;
            // Shows the title text until the controller calls SetStatus for the first time.
            calibrationStatusLabel.Text = I18n.Settings.Get("devicesCalibrationScreenTitle");
        }
        
        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            titleView.Width = Width;

            calibrationStatusLabel.CenterX = Width * 0.5f;
            calibrationStatusLabel.CenterY = Height * 0.5f;
        }

        public void SetStatus(string statusText) {
            // Called from the controller's Update every frame while calibration runs, so the text
            // is replaced each frame.
            calibrationStatusLabel.Text = statusText;
        }
    }
}
