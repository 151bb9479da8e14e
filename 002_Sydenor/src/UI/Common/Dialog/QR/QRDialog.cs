/*
 * A cancellable dialog that shows a QR code for a URL above a title and a message. SetData fills
 * the text, renders the URL to a texture and then sizes the dialog. Sizing hides the code when too
 * little height is left for it. LayoutChildren centers the image horizontally and, when the image
 * is shown, stacks the title and the message beneath it.
 */
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.QR
{
    public class QRDialog : Design3Dialog
    {
        public override Color? CustomOverlayColor => Colors.Design3.Background.OverlayDialog;

        protected UIRawImageView imageView;

        public QRDialogViewModel ViewModel { get; private set; }
        
        protected bool IsTitle => titleLabel != null && !string.IsNullOrEmpty(titleLabel.Text);

        protected bool IsMessage => messageLabel != null && !string.IsNullOrEmpty(messageLabel.Text);
        
        protected bool IsImage => imageView != null && !imageView.Hidden;
    
        protected override void Initialize()
        {
            base.Initialize();
            // With zero insets and a default width of 960, the image can span the full width. The
            // background is clear, and the overlay color comes from CustomOverlayColor.
            Insets = new Insets(0f);
            VerticalSpacing = 48f;
            DefaultWidth = 960f;
            BackgroundColor = Consts.Colors.Clear;
            
            imageView = UIRect.Create<UIRawImageView>(transform, "imageView");
            
            SetCancellable();
        }

        public void SetData(QRDialogViewModel model)
        {
            if (model == null)
                return;
            
            ViewModel = model;
            SetTitle(ViewModel.Title);
            SetMessage(ViewModel.Message);
            SetImage(ViewModel.URL);
            SetPreferredSize();
        }

        private void SetImage(string url)
        {
            imageView.Texture = QRCodeUtils.GetQRTexture(url);
            // Unhiding here undoes a hide from an earlier layout that was too small, so each
            // SetData gives the image a new chance.
            NeedsLayoutChildren = true;
            imageView.Hidden = false;
        }

        protected override UILabel CreateTitleLabel(string text)
        {
            UILabel label = base.CreateTitleLabel(text);
            label.FontSize = 40;
            return label;
        }

        protected override UILabel CreateMessageLabel(string text)
        {
            UILabel label = base.CreateMessageLabel(text);
            label.TextComponent.lineSpacing = 1.5f;
            return label;
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();

            // Once the image is hidden, it adds no height until SetImage shows it again.
            if (imageView.Hidden)
                return;
            
            // 848 is the total height budget. For example, text taking 400 with a spacing of 48
            // leaves 400 for the image. Text taking 700 leaves exactly 100, which hides the image.
            float maxHeight = 848f - Height - VerticalSpacing;

            if (maxHeight <= 100f)
            {
                imageView.Hidden = true;
                return;
            }
            
            float imageWidth = Width - Insets.leftRight;
            // Width 960 with zero insets gives a 960 by 720 box (3:4 ratio), its height capped by
            // maxHeight, that the image is trimmed into.
            imageView.TrimSize(imageWidth, Mathf.Min(imageWidth * 3f /4f, maxHeight), true);
            Height += imageView.Height + VerticalSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            imageView.CenterX = Width / 2f;
            
            if (IsImage)
            {
                imageView.Top = Insets.top;
            
                // These are Unity object checks, so a missing or destroyed label is skipped.
                if (titleLabel)
                    titleLabel.Top = imageView.Bottom + VerticalSpacing;

                // Without a title, the message sits one spacing plus 16 below the image. With a
                // title, it sits 16 below the title.
                if (messageLabel)
                    messageLabel.Top = titleLabel == null 
                        ? imageView.Bottom + VerticalSpacing + 16f
                        : titleLabel.Bottom + 16f;
            }
        }
    }
}
