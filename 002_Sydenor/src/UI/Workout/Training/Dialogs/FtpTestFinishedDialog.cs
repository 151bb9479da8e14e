/*
 * A dialog shown after an FTP test that places a picture at the top, with a heading and the
 * reached FTP value laid over it, and a continue and an end button below. SetFtp fills in the
 * value after Initialize has built the views. It also starts a ten-second timed click on the
 * continue button. Size and layout add the picture's height on top of the base dialog and centre
 * the two labels vertically within the picture.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using Sydenor.Backend.Translation;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Workout.Training.Dialogs
{
    public class FtpTestFinishedDialog : Design3Dialog
    {
        private const string ImagePath = "Images/Design3/Dialogs/ftp-test-finished";
        private const float ImageHeight = 540.0f;
        private const float LabelLeftImageInset = 80.0f;
        private const float LabelSpacing = 8.0f;
        
        private UIRawImageView image;
        private UILabel testFinishedLabel;
        private UILabel ftpLabel;
        private SimpleButton continueButton;
        
        private readonly Color ftpLabelColor = Consts.Colors.Design3.NonContextual.JeansBlue.Default;
        /// <summary>
        /// A 120-point upper-case extra-bold italic style for the large FTP figure.
        /// </summary>
        private readonly LabelStyle ftpLabelStyle = new (Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800, 120.0f, FontStyles.UpperCase, TextAnchor.MiddleLeft);

        public Action ContinueAction { get; set; }
        public Action EndAction { get; set; }

        public void SetFtp(int ftp) {
            ftpLabel.Text = I18n.Get("FtpTestFinishedDialogAchievedFtp", ftp);
            // The timed click is only armed once a value is shown, so the continue button counts
            // down from the moment the result appears.
            continueButton.CountDown().SetTimedClick(TimeSpan.FromSeconds(10));
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// A clear overlay means nothing behind the dialog is dimmed.
        /// </summary>
        public override Color? CustomOverlayColor => Consts.Colors.Clear;

        protected override void Initialize() {
            base.Initialize();
            BackgroundColor = Consts.Colors.Design3.Background.OverlayDialog;
            SetTitle(I18n.Get("FtpTestFinishedDialogText"));
            continueButton = AddButton(I18n.Get("FtpTestFinishedDialogContinue"), action: () => ContinueAction?.Invoke());
            continueButton.CountDown(true);
            AddButton(I18n.Get("FtpTestFinishedDialogButton"), DialogActionStyle.Cancel, () => EndAction?.Invoke());
            
            image = Create<UIRawImageView>(transform, "image");
            image.Texture = Resources.Load<Texture>(ImagePath);
            image.Height = ImageHeight;
            // The width keeps the texture's aspect ratio at the fixed height. For example, a 1920
            // by 1080 texture gives 540 / 1080 * 1920 = 960.
            image.Width = image.Height / image.Texture.height * image.Texture.width;

            testFinishedLabel = LabelFactory.Design3.Create(transform, "testFinishedLabel", LabelStyles.Display60, Consts.Colors.Design3.Text.Default, I18n.Get("FtpTestFinishedDialogTitle"));

            // The label starts with a value of 0 until SetFtp replaces it.
            ftpLabel = LabelFactory.Design3.Create(transform, "ftpLabel", ftpLabelStyle, ftpLabelColor, I18n.Get("FtpTestFinishedDialogAchievedFtp", 0));
        }

        public override void SetPreferredSize() {
            base.SetPreferredSize();
            // The dialog becomes at least as wide as the picture and gains the picture's height on
            // top of the base content.
            Width = Mathf.Max(Width, image.Width);
            Height += image.Height;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            // Buttons[0] is the continue button, which is added first, so the title sits one
            // spacing above the button row.
            titleLabel.Bottom = Buttons[0].Top - VerticalSpacing;
            
            image.CenterX = Width / 2;
            image.Top = 0;
            
            testFinishedLabel.TrimWidth();
            testFinishedLabel.Left = image.Left + LabelLeftImageInset;
            testFinishedLabel.Top = image.Top;

            ftpLabel.TrimWidth();
            ftpLabel.Left = image.Left + LabelLeftImageInset;
            ftpLabel.Top = testFinishedLabel.Bottom + LabelSpacing;

            // Both labels were first stacked from the picture's top, so ftpLabel.Bottom is the
            // height of the label block. Half the leftover space centres it. For example, a
            // 200-unit block in the 540-unit picture moves down by 170.
            var offset = (image.Height - ftpLabel.Bottom) / 2;
            testFinishedLabel.Top += offset;
            ftpLabel.Top += offset;
        }
    }
}
