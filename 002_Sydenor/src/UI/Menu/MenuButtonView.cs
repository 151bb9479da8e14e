/*
 * A menu tile made of a white button with a small light-gray label below it. Clicks are forwarded
 * to ButtonClickAction, and SetButtonIcon and SetButtonLabel fill in the content once Initialize
 * has created both children.
 */
using System;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
    public class MenuButtonView : UIView
    {
        private const int LabelOffset = 15;
        private const float LabelWidthOffset = 10;

        private UILabel Label;

        public Action ButtonClickAction { get; set; }

        public UIButton Button { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Button = ButtonFactory.CreateWhite(transform, null);
            // The lambda reads ButtonClickAction at click time, so the action can be assigned or
            // replaced after Initialize; while it is null a click does nothing.
            Button.OnClick.AddListener(() => { ButtonClickAction?.Invoke(); });

            Label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            Label.name = "Label";
            Label.Color = Colors.LightGray;
            Label.Alignment = TextAnchor.UpperCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Size = new Vector2(90, 145);
            Button.Layout();
            Button.Image.Layout();

            // The label is 10 wider than the button and shifted 5 left, so with a 90-wide button
            // it spans 100 and overhangs by 5 on each side. Its height is what remains of the
            // fixed 145 after the button and the 15 gap.
            Label.Width = Button.Width + LabelWidthOffset;
            Label.Height = Height - Button.Height - LabelOffset;

            var labelPosition = Label.Position;
            labelPosition.y = Button.Position.y + Button.Height + LabelOffset;
            labelPosition.x = Button.Position.x - 5;
            Label.Position = labelPosition;
        }

        public void SetButtonIcon(Sprite icon)
        {
            Button.Image.Color = Colors.Black;
            Button.Icon = icon;
            Button.Image.Size = Button.Image.NativeSize / 2;
        }

        public void SetButtonLabel(string label)
        {
            Label.Text = label;
            SetOverflow();
        }

        private void SetOverflow()
        {
            // Short text may overflow horizontally instead of wrapping. With an 80-wide button,
            // any trimmed text narrower than 100 qualifies.
            if (Label.GetTrimmedSize().x < Button.Width * 1.25f)
            {
                Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            }
        }
    }
}
