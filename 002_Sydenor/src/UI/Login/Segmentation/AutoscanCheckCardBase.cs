/*
 * Serves as the base for a requirement card that stacks an image, a round numbered badge and a
 * wrapped answer label, top to bottom and centred horizontally. Initialize builds the children
 * from size properties that subclasses can override, and Set fills the text and textures. SetWidth
 * and LayoutChildren then place the stack within whatever width the owning screen assigns. The
 * badge is public so the screen can line up a connector with its centre.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class AutoscanCheckCardBase : UIButton
    {
        public UIRawImage CardImage;
        public UIImageLabel IconLeft;
        private UILabel answerLabel;
        private const int SideInset = 24;

        /// <summary>
        /// Used as the answer label's FontSizeMax, a ceiling rather than a fixed size.
        /// </summary>
        protected virtual float AnswerLabelFontSize => 28f;
        protected virtual Vector2 CardImageSize => new Vector2(352, 280);
        protected virtual float AnswerLabelTrimSize => 472f;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Clear;
            // The card's Button component is switched off, so the card is laid out as a button
            // view without that component handling clicks.
            ButtonComponent.enabled = false;

            CreateLeftIcon();
            CardImage = Create<UIRawImage>(transform);
            CardImage.Size = CardImageSize;

            answerLabel = LabelFactory.Design3.Create(
                transform,
                nameof(answerLabel), 
                LabelStyles.Text28ExtraBold,
                Colors.Design3.Text.Default
            );
            answerLabel.Alignment = TextAnchor.MiddleCenter;
            answerLabel.FontSizeMax = AnswerLabelFontSize;
        }

        private void CreateLeftIcon()
        {
            
            IconLeft = Create<UIImageLabel>(transform, "IconLeft");
            LabelFactory.Design3.Style(IconLeft.Label,LabelStyles.Text28ExtraBold, Colors.Design3.Text.Default);
            IconLeft.BackgroundColor = Colors.Design3.Background.Subtle;
            IconLeft.Size = GetLeftIconSize();
            // Uses the largest radius value, so the square badge size from GetLeftIconSize is
            // rounded as far as the view allows.
            IconLeft.SetCornerRadius(float.MaxValue);
        }

        public void Set(string leftIconText, string rightIconPath, string answerText, string cardImagePath)
        {
            IconLeft.Text = leftIconText;
            CardImage.Texture = Resources.Load<Texture2D>(cardImagePath);
            answerLabel.Text = answerText;
            // Trimmed here at natural size; LayoutChildren trims it again against
            // AnswerLabelTrimSize.
            answerLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Children are centred on Width / 2, so a new width also flags a relayout.
        /// </summary>
        public void SetWidth(float width)
        {
            Width = width;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            CardImage.Top = 0;
            CardImage.CenterX = Width / 2;

            IconLeft.Label.TrimSize();
            IconLeft.CenterX = Width / 2;
            // SideInset * 5 / 3 is integer math, 120 / 3 = 40. On desktop the badge top is 280 +
            // 40 = 320, and with a 72 badge the label top is 320 + 72 + 24 = 416.
            IconLeft.Top = CardImage.Bottom + SideInset * 5 / 3;

            answerLabel.TrimSize(AnswerLabelTrimSize);
            answerLabel.Top = IconLeft.Bottom + SideInset;
            answerLabel.CenterX = Width / 2;
        }

        protected abstract Vector2 GetLeftIconSize();
        protected abstract Vector2 GetRightIconSize();
        protected abstract int GetFontSize();
    }

}
