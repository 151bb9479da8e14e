/*
 * Draws one incoming-kudos card, with an icon at the top and the sender's name on a rounded
 * backing strip along the bottom, all centred horizontally. Set fills in the content and flags a
 * relayout. LayoutChildren then places the pieces from the card's own width and height.
 */
#nullable enable
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Training.Kudos
{
    public class KudosInfoView : UIView
    {
        private UILabel label = default!;
        private UIView labelBackground = default!;
        private UIImage image = default!;

        protected override void Initialize()
        {
            base.Initialize();

            // Create the views.
            labelBackground = UIRect.Create<UIView>(transform, "labelBackground");
            labelBackground.BackgroundColor = Colors.Black40;
            labelBackground.SetCornerRadius(12.0f);

            label = UIRect.Create<UILabel>(transform, "label");
            label.FontSize = 20.0f;
            label.Font = Fonts.WorkSansBold;
            label.Color = Colors.White;
            label.EnableWordWrapping = false;

            image = UIRect.Create<UIImage>(transform, "image");
        }

        public void Set(string senderName, Sprite sprite, bool isMainRider)
        {
            // The backing turns blue when isMainRider is true and otherwise keeps the translucent
            // black it was given at creation.
            labelBackground.BackgroundColor = isMainRider ? Colors.Blue : Colors.Black40;

            label.Text = senderName;
            // Shrinks the label to its text, so the backing width computed in LayoutChildren
            // follows the length of the name.
            label.TrimSize();
            image.Sprite = sprite;

            // Sizes changed above, so positions must be recomputed in the next layout pass.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            label.CenterX = Width / 2;
            label.Bottom = Height;

            // The backing is 20 wider than the label, giving 10 units of padding on each side; for
            // example, an 80-wide name gets a 100-wide strip.
            labelBackground.Size = new Vector2(label.Size.x + 20.0f, label.Size.y);
            labelBackground.CenterX = Width / 2;
            labelBackground.Bottom = Height;

            image.Size = new Vector2(50.0f, 42.0f);
            image.CenterX = Width / 2;
            image.Top = 0.0f;
        }
    }
}
