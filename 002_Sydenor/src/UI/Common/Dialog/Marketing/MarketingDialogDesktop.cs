/*
 * Desktop marketing dialog that stacks the image above the title and message, with the image as
 * wide as the content area and three quarters as tall.
 */
using Sydenor.UI.Common.Buttons;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Marketing
{
    public class MarketingDialogDesktop : MarketingDialogBase
    {
        public override void SetPreferredSize()
        {
            base.SetPreferredSize();

            // The image is turned off when the text-only height is within 100 of 848; for example,
            // a height of 760 leaves 88, so no image is shown.
            if (848f - Height <= 100 && imageView != null)
                imageView.Active = false;

            if (!HasImage)
                return;

            var halfSpaceWidth = Width - Insets.leftRight;
            
            // For example, with Width 960 and side insets of 80 in total, the image is fitted
            // within 880 by 660.
            imageView.TrimSize(halfSpaceWidth, halfSpaceWidth * 3 / 4f, true);
            
            // The extra height makes room for the image plus one vertical spacing above the text.
            Height = Height + imageView.Height + VerticalSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (!HasImage)
                return;

            imageView.CenterX = Width / 2;
            imageView.Top = Insets.top;

            if (titleLabel != null)
                titleLabel.Top = imageView.Bottom + VerticalSpacing;

            // When there is no title, the message moves up directly under the image.
            if (messageLabel != null)
                messageLabel.Top = titleLabel == null ? imageView.Bottom + VerticalSpacing : titleLabel.Bottom + TitleSubtitleSpacing;
        }
    }
}
