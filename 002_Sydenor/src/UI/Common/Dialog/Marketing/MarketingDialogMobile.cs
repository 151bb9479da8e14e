/*
 * Mobile marketing dialog that puts the image at the top left with the title and message in a
 * 450-wide column to its right. Text heights are capped at 150 each. SetPreferredSize works out a
 * width and height from the active buttons, the text and the image. LayoutChildren then moves the
 * text beside the image.
 */
using System.Linq;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Marketing
{
    public class MarketingDialogMobile : MarketingDialogBase
    {
        private const float MaxTitleHeight = 150f;
        private const float MaxMessageHeight = 150f;
        private const float TextWidth = 450f;
        private static readonly Vector2 ImageSize = new Vector2(400f, 300f);

        public override void SetPreferredSize()
        {
            // Only active buttons count toward the size, and each one is sized before its width is
            // read.
            var actions = Buttons.Where(x => x.Active).ToList();
            actions.ForEach(x => x.SetPreferredSize());
            
            // For example, buttons 200 and 180 wide with spacing 20 and side insets of 80 in total
            // give 220 + 200 - 20 + 80 = 480; with DefaultWidth 960, the width stays 960.
            float buttonsWidth = actions.Sum(x => x.Width + ButtonSpacing) - ButtonSpacing + Insets.leftRight;

            Width = Mathf.Max(DefaultWidth, buttonsWidth);

            float contentWidth = Width - Insets.leftRight;
            float requiredHeight = Insets.topBottom;

            if (titleLabel != null)
            {
                // Next to an image the text column is fixed at 450; without an image it uses the
                // full content width.
                titleLabel.TrimSize(HasImage ? TextWidth : contentWidth);
                titleLabel.Height = Mathf.Min(titleLabel.Height, MaxTitleHeight);
                requiredHeight += titleLabel.Height;
            }

            if (messageLabel != null)
            {
                messageLabel.TrimSize(HasImage ? TextWidth : contentWidth);
                messageLabel.Height = Mathf.Min(messageLabel.Height, MaxMessageHeight);
                requiredHeight += messageLabel.Height;
                // The title-to-subtitle gap is added only when both labels exist.
                requiredHeight += titleLabel != null ? TitleSubtitleSpacing : 0;
            }

            float actionHeight = 0f;
            
            if (actions.Count > 0)
            {
                // Buttons share one row, so only the tallest one adds height, plus one vertical
                // spacing when there is text above it.
                actionHeight += actions.Max(x => x.Height);
                actionHeight += (titleLabel != null || messageLabel != null) ? VerticalSpacing : 0;
            }

            requiredHeight += actionHeight;
            Height = requiredHeight;

            // With an image, the dialog grows so that the 400 by 300 image, a spacing and the 450
            // text column fit side by side, and so that the image plus the button row fit
            // vertically.
            if (HasImage)
            {
                imageView.TrimSize(ImageSize.x, ImageSize.y, trimHeight: true);

                Width = Mathf.Max(Width, ImageSize.x + VerticalSpacing + TextWidth + Insets.leftRight);
                Height = Mathf.Max(Height, Insets.topBottom + actionHeight + ImageSize.y + VerticalSpacing);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The image is placed at the top left even when it is inactive; the text is moved only
            // when HasImage is true.
            imageView.Top = Insets.top;
            imageView.Left = Insets.left; 

            if (HasImage)
            {
                if (titleLabel != null)
                {
                    titleLabel.TrimSize(TextWidth);
                    titleLabel.Height = Mathf.Min(titleLabel.Height, MaxTitleHeight);
                    titleLabel.Left = imageView.Right + VerticalSpacing;
                }

                if (messageLabel != null)
                {
                    messageLabel.TrimSize(TextWidth);
                    messageLabel.Height = Mathf.Min(messageLabel.Height, MaxMessageHeight);
                    // Without a title, the message starts at the top inset beside the image.
                    messageLabel.Top = titleLabel == null
                        ? Insets.top
                        : titleLabel.Bottom + TitleSubtitleSpacing;
                    messageLabel.Left = imageView.Right + VerticalSpacing;
                }
            }
        }
    }
}
