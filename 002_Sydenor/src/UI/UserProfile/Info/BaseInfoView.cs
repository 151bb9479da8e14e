/*
 * A base card for small profile info tiles: a 188×84 canvas-coloured view with a muted title
 * label. Subclasses call the base Initialize and LayoutChildren first, then add and place their
 * own content. SetTitle marks the layout dirty, so the label is trimmed and placed again on the
 * next pass.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Info
{
    public class BaseInfoView : UIView
    {
        protected const float HorizontalInset = 24f;
        protected const float VerticalInset = 12f;

        private const float ReferenceWidth = 188.0f;
        private const float ReferenceHeight = 84.0f;

        protected UILabel titleLabel;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Canvas;

            titleLabel = LabelFactory.Design3.Create(
                parent: transform,
                name: "titleLabel",
                style: LabelStyles.Text14,
                color: Colors.Design3.Text.Muted);

            Size = new Vector2(ReferenceWidth, ReferenceHeight);
        }

        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize();
            // TrimSize fits the label to its text first. Its width is then fixed to the view width
            // minus both insets, for example 188 − 48 = 140.
            titleLabel.Width = Width - HorizontalInset * 2.0f;
            titleLabel.Position = new Vector2(HorizontalInset, VerticalInset);
        }
    }
}
