/*
 * Serves as the shared base for a rounded answer button: an icon on the left, a label after it and
 * a chevron on the right, all centred vertically. Initialize asks the subclass for height, icon
 * size and font size. Set swaps the icon and text and flags a relayout. LayoutChildren places the
 * three children from the left and right edges with a fixed 24 inset.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class AnswerButtonBase : UIButton
    {
        private UIImage answerIcon;
        private UILabel answerLabel;
        private UIImage chevronIcon;
        private const int SideInset = 24;
        private const string ChevronIconPath = "Images/Icons/icon-chevron-right";

        protected override void Initialize()
        {
            base.Initialize();

            // Height, icon size and font size come from the subclass hooks, read once here during
            // Initialize.
            Height = GetViewHeight();
            SetCornerRadius(16);
            BackgroundColor = Colors.LightGray;

            answerIcon = Create<UIImage>(transform);
            answerIcon.name = nameof(answerIcon);
            answerIcon.Color = Colors.Black40;
            answerIcon.Size = new Vector2(GetIconSize(), GetIconSize());

            answerLabel = LabelFactory.Create(transform, GetFontSize(), Fonts.WorkSansBlack);
            answerLabel.name = nameof(answerLabel);
            answerLabel.Color = Colors.Black;

            chevronIcon = Create<UIImage>(transform);
            chevronIcon.name = nameof(chevronIcon);
            chevronIcon.Sprite = Resources.Load<Sprite>(ChevronIconPath);
            // The chevron is drawn at half its sprite's native pixel size.
            chevronIcon.Size = chevronIcon.NativeSize / 2f;
            chevronIcon.Color = Colors.Black;

            this.AddComponent<MouseOverPointer>();
        }

        public void Set(string iconPath, string answerText)
        {
            // A path not found under Resources gives a null sprite from Resources.Load.
            answerIcon.Sprite = Resources.Load<Sprite>(iconPath);
            answerLabel.Text = answerText;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            answerIcon.CenterY = Height / 2f;
            answerIcon.Left = SideInset;

            // The label is sized to its text before placing; with the desktop 40 icon it starts at
            // 24 + 40 + 24 = 88.
            answerLabel.TrimSize();
            answerLabel.CenterY = Height / 2f;
            answerLabel.Left = answerIcon.Right + SideInset;

            chevronIcon.CenterY = Height / 2f;
            // The chevron hangs from the right edge at the same 24 inset, whatever the label's
            // width.
            chevronIcon.Right = Width - SideInset;
        }

        protected abstract int GetViewHeight();
        protected abstract int GetIconSize();
        protected abstract int GetFontSize();
    }
}
