/*
 * Shows a marketing-style dialog announcing that a challenge stage has ended. It lays a logo, a
 * stage badge, a stage number and a finished caption over the base dialog's header image.
 * Initialize creates the extra views, Set fills them from a zero-based stage index and two image
 * URLs, and the layout positions them at fixed offsets from the image.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog.Marketing;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.Translation;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.GlobalChallenge.Dialogs
{
    public class GlobalChallengeStageEndedDialog : MarketingDialogBase
    {
        private UICachedRawImageView logoImage;
        private UICachedImageView stageImage;
        private UILabel stageLabel;
        private UILabel finishedLabel;

        protected override void Initialize()
        {
            base.Initialize();
            
            logoImage = Create<UICachedRawImageView>(transform, "logoImage");
            logoImage.Size = new Vector2(280, 130);

            stageImage = Create<UICachedImageView>(transform, "stageImage");
            stageImage.Size = new Vector2(80, 80);

            stageLabel = LabelFactory.Design3.Create(transform,"finishedLabel", LabelStyles.Display48, Colors.Design3.Text.Default);
            stageLabel.TrimSize();
            
            finishedLabel = LabelFactory.Design3.Create(transform,"finishedLabel", LabelStyles.Display96, Colors.Design3.Text.Accent);
            finishedLabel.Text = I18n.Get("GlobalChallengeStagePopupFinishedLabel");
            finishedLabel.TrimSize();
        }

        public void Set(int stageIndex, string logoUrl, string badgeUrl)
        {
            stageImage.Url = badgeUrl;
            logoImage.Url = logoUrl;
            // The stage index is zero-based and shown one-based; e.g. stageIndex 0 is formatted as
            // stage 1.
            stageLabel.Text = I18n.Get("GlobalChallengeNewStagePopupStageLabel", stageIndex + 1);
            stageLabel.TrimSize();
            
            NeedsLayoutChildren = true;
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();

            imageView.SetWidthPreserveAspect(960);
            // The header image is scaled to 960 wide, and its height plus one spacing is added to
            // the base size; e.g. a 2:1 image adds 480 plus VerticalSpacing.
            Height += imageView.Height + VerticalSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            imageView.CenterX = Width / 2;
            
            imageView.Top = 0;
            // The title and message are pushed below the image, matching the extra height added in
            // SetPreferredSize.
            titleLabel.Top = imageView.Bottom + VerticalSpacing;
            messageLabel.Top = titleLabel.Bottom + TitleSubtitleSpacing;
            logoImage.SetWidthPreserveAspect(280);
            logoImage.Right = imageView.Right - 20;
            logoImage.Bottom = imageView.Bottom - 20;
            
            stageImage.Left =  imageView.Left + 80;
            // Badge, stage label and caption sit at fixed offsets inside the image, with the label
            // vertically centred on the badge and the caption 16 below it.
            stageImage.Top = imageView.Top + 177;
            
            stageLabel.Left = stageImage.Right + 8;
            stageLabel.CenterY = stageImage.CenterY;

            finishedLabel.Left =  imageView.Left + 80;
            finishedLabel.Top = stageImage.Bottom + 16;
        }
    }
}
