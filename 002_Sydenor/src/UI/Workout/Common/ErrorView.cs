/*
 * Error placeholder that stacks an image, a message and a "try again" button, each centred
 * horizontally. TrimSize sizes the view to that content, and LayoutChildren centres the stack
 * vertically in whatever height the view has. Callers set the text with SetLabel and the click
 * handler with SetButtonAction.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;
using ButtonStyle = Sydenor.UI.Common.Factories.ButtonStyle;

namespace Sydenor.UI.Workout.Common
{
    public class ErrorView : UIRect
    {
        private const float Spacing = 24;

        protected UIButton button;
        protected UIImage image;
        protected UILabel label;

        protected override void Initialize()
        {
            base.Initialize();

            image = UIRect.Create<UIImage>(transform);
            image.Sprite = Resources.Load<Sprite>("Images/Workouts/ilu-empty-state-error");
            image.Size = image.NativeSize / 2.0f;

            label = LabelFactory.Design3.Create(transform, "label", LabelStyles.Text20Bold, Colors.Design3.Text.Muted,
                I18n.Workout.Get("anErrorHasOccured"));
            label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            label.Alignment = TextAnchor.MiddleCenter;
            label.TrimSize();
            
            button = ButtonFactory.Create(transform, I18n.General.Get("tryAgainButton"), null,
                ButtonSize.Plain, ButtonStyle.Plain);
            button.BackgroundColor = Colors.Workouts.Jonquil;
            button.SetCornerRadius(4);
            button.Label.Font = Fonts.Design3.HeadingPro.DoubleExtraBold700;
            button.Label.FontSize = 16;
            button.Label.Color = Colors.Workouts.Black;
            button.LeftInset = 16;
            button.RightInset = 16;
            button.MinWidth = 44;
            button.SetPreferredWidth();
            button.Height = 40;
        }

        public void SetLabel(string text)
        {
            label.Text = text;
            label.TrimSize();
            // Only the view's layout is marked here; its own size stays unchanged until TrimSize
            // is called again.
            NeedsLayoutChildren = true;
        }

        public void SetButtonAction(Action action)
        {
            // Removing the listeners first keeps exactly one action on the button. A null action
            // throws only when the button is clicked.
            button.OnClick.RemoveAllListeners();
            button.OnClick.AddListener(() => action());
        }

        /// <summary>
        /// Width is the widest of the three children, and height is their sum plus two gaps. An
        /// image of 120, a label of 24 and a button of 40 give a height of 232.
        /// </summary>
        public void TrimSize()
        {
            Width = GetContentWidth();
            Height = GetContentHeight();
        }

        public UIButton GetButton()
        {
            return button;
        }
        
        private float GetContentWidth()
        {
            return Mathf.Max(
                image.Width, label.Width, button.Width);
        }

        private float GetContentHeight()
        {
            return image.Height + label.Height + button.Height + Spacing * 2;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            image.CenterX = Width * 0.5f;
            // Centres the stack vertically; when the view is shorter than its content, this top is
            // negative.
            image.Top = (Height - GetContentHeight()) / 2;
            
            label.CenterX = Width * 0.5f;
            label.Top = (image.Bottom) + Spacing;
            
            button.CenterX = Width * 0.5f;
            button.Top = (label.Bottom) + Spacing;
        }
    }
}
