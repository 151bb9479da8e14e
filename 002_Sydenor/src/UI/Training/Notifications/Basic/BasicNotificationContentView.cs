/*
 * Draws a basic pill-shaped notification card with an image on the left and a text line above a
 * title line. Initialize builds the children with a placeholder image and default colors, and Set
 * replaces them from BasicNotificationData. SetPreferredSizes sizes both labels and flags a
 * relayout, GetParentPreferredSize derives the card size from the label sizes, and LayoutChildren
 * scales the image and stacks the labels.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Consts;
using UnityEngine;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Training.Notifications.Basic
{
    public class BasicNotificationContentView : NotificationContentViewBase
    {
        /// <summary>
        /// Resources path of the texture shown when the data has no image URL.
        /// </summary>
        private const string DefaultImageUrl = "Images/Workouts/Icons/sydenor-placeholder";

        public UILabel TextLabel { get; private set; }
        public UILabel TitleLabel { get; private set; }
        public UICachedRawImageView Image { get; private set; }

        /// <summary>
        /// Also sets the label start on the left and, halved, the corner radius: 124 gives a radius
        /// of 62.
        /// </summary>
        public override float MinHeight { get; protected set; } = 124;

        protected override float Inset => 24;

        protected override void Initialize()
        {
            base.Initialize();
            this.SetCornerRadius(this.MinHeight / 2);
            this.MaskChildren = true;

            this.Image = UIRect.Create<UICachedRawImageView>(transform, "Image");
            this.Image.LoadRawImage = true;

            this.TextLabel = LabelFactory.Create(this.transform, font: Consts.Fonts.Workouts.Roboto400, fontSize: 28);
            TextLabel.name = "TextLabel";
            TextLabel.Color = Consts.Colors.Workouts.Light;
            TextLabel.Alignment = TextAnchor.MiddleLeft;

            this.TitleLabel = LabelFactory.Create(this.transform, font: Consts.Fonts.Workouts.Roboto700, fontSize: 32);
            TitleLabel.name = "TitleLabel";
            TitleLabel.Alignment = TextAnchor.MiddleLeft;

            this.TitleLabel.Left = this.TextLabel.Left = MinHeight;

            // Defaults are applied so the card has a texture and colors even before Set is called.
            SetImage();
            SetColor();
            SetBackgroundColor();
        }

        public override void SetPreferredSizes()
        {
            SetPreferredSize(this.TextLabel);
            SetPreferredSize(this.TitleLabel);

            NeedsLayoutChildren = true;
        }

        public override Vector2 GetParentPreferredSize()
        {
            // Both labels are stacked with Inset above and below, and the result is floored at
            // MinHeight. For example, 40 + 34 + 48 = 122 becomes 124.
            float height = this.TitleLabel.Height + this.TextLabel.Height + 2 * Inset;
            float width = Mathf.Max(TextLabel.Right, TitleLabel.Right) + 2 * Inset;
            float height2 = Mathf.Max(MinHeight, height);
            return new Vector2(width, height2);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The image shrinks with the card below MinHeight, so a height of 62 gives a factor of
            // 0.5, and it never grows beyond MaxImageSize. Its center x is scaled by the same
            // factor.
            var minSizeFraction = Mathf.Min(this.Height / MinHeight, 1.0f);
            this.Image.Size = MaxImageSize * minSizeFraction * Vector2.one;

            float cx = this.MaxImageSize / 2f + this.Inset;
            this.Image.Center = new Vector2(cx * minSizeFraction, this.Height / 2f);

            // The text line sits at the top with the title under it. Each label is centered
            // vertically when the other label's text is empty.
            this.TextLabel.Top = string.IsNullOrEmpty(this.TitleLabel.Text)
                ? (this.Height - this.TextLabel.Height) / 2
                : Inset;
            this.TitleLabel.Top = string.IsNullOrEmpty(this.TextLabel.Text)
                ? (this.Height - this.TitleLabel.Height) / 2
                : this.TextLabel.Bottom;
        }

        public override void Set(INotificationData data)
        {
            // Data of any other type is ignored, and the card keeps its current content.
            if (!(data is BasicNotificationData notifData))
            {
                return;
            }

            TitleLabel.Text = notifData.Title;
            TextLabel.Text = notifData.Text;
            SetImage(notifData.Url);
            SetColor(notifData.TitleColor);
            SetBackgroundColor(notifData.BackgroundColor);
        }

        private void SetImage(string url = null)
        {
            // A null or empty URL clears Url and shows the bundled placeholder; otherwise only Url
            // is set.
            if (string.IsNullOrEmpty(url))
            {
                Image.Url = null;
                Image.Texture = Resources.Load<Texture2D>(DefaultImageUrl);
            }
            else
            {
                Image.Url = url;
            }
        }

        private void SetColor(Color? titleColor = null)
        {
            // A null color falls back to the base class defaults, and the background color below
            // does the same.
            TitleLabel.Color = titleColor ?? DefaultTitleColor;
        }

        private void SetBackgroundColor(Color? backgroundColor = null)
        {
            BackgroundColor = backgroundColor ?? DefaultBackgroundColor;
        }
    }
}
