/*
 * A toast view with an icon, a text label, a close button that can be turned off and an action
 * button that is off by default, shown and hidden through a ToastNotificationsController found in
 * Awake. Show hands the toast to the controller and, when HideTimeout is positive, schedules Hide
 * after that many seconds; Hide marks the toast as hiding and asks the controller to remove it.
 * TrimSize works out width and height from the children and picks a portrait or normal
 * arrangement, and LayoutChildren places the children by that choice. portraitLayout changes only
 * in TrimSize, so layout follows whatever the last TrimSize call decided.
 */
using System;
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Buttons;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class ToastNotification : UIView
    {
        /// <summary>
        /// A maxNotificationWidth below this value passed to TrimSize switches to the stacked
        /// portrait arrangement.
        /// </summary>
        private const float PortraitWidthThreshold = 550f;

        private bool isTvOs;

        public UIImage Image { get; private set; }

        public UILabel Label { get; private set; }

        public TimeSpan HideTimeout { get; set; }
        public bool IsDisplayed { get; private set; }

        public bool CloseButtonActive
        {
            get => closeButton.Active;
            // On tvOS the close button is forced inactive whatever value is assigned, so the
            // getter can read false right after setting true.
            set => closeButton.Active = !isTvOs && value;
        }
        public bool IsHiding { get; private set; }

        UIButton actionButton;
        private SimpleButton closeButton;

        public string Text
        {
            get => Label != null ? Label.Text : null;
            // The getter tolerates a missing Label, but the setter needs Initialize to have
            // created it first.
            set => Label.Text = value;
        }
        public Sprite Icon
        {
            get => Image != null ? Image.Sprite : null;
            set => Image.Sprite = value;
        }

        private bool portraitLayout;
        private ToastNotificationsController controller;

        protected override void Awake()
        {
            base.Awake();

            // When no controller exists in the scene this stays null, and Show and Hide then
            // return without doing anything.
            controller = FindAnyObjectByType<ToastNotificationsController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            isTvOs = global::PeldaRia.UI.Util.Platform.IsTvOs;

			BackgroundColor = Colors.Design3.Toast.Background.Default;

            Image = UIRect.Create<UIImage>(transform, nameof(Image));
            Image.Size = new Vector2(48, 48);

            Label = LabelFactory.Design3.Create(transform, nameof(Label), LabelStyles.Text24Bold, Colors.Design3.Text.Default);
            closeButton = ButtonFactory.Design3.Create(transform, "closeButton", ButtonStyles.ToastCloseIcon, icon: Resources.Load<Sprite>("Images/Design3/Toast/icon-no"), action: Hide);
            // Set through the property rather than on the button so that the tvOS rule applies.
            CloseButtonActive = true;

            actionButton = ButtonFactory.Design3.Create(transform, "actionButton", ButtonStyles.Accent.Large);
            actionButton.Active = false;

            Height = 104;
            SetCornerRadius(float.MaxValue); //always displays cicle corners
        }

        public void SetNotificationAction(Action action, string actionButtonText)
        {
            // On tvOS the button stays hidden and the action is never registered.
            if (isTvOs) return;

            actionButton.Active = true;
            // Each call adds another listener and removes none, so calling this twice makes one
            // click run both actions.
            actionButton.OnClick.AddListener(() =>
            {
                action?.Invoke();
            });
            actionButton.Text = actionButtonText;
            NeedsLayoutChildren = true;
        }

        public void Show()
        {
            // Without a controller nothing is shown, no hide is scheduled and IsDisplayed stays
            // false.
            if (controller == null) return;

            controller.ShowToastNotification(this, true);

            if (HideTimeout > TimeSpan.Zero)
            {
                // A zero or negative timeout, which includes the default TimeSpan, schedules
                // nothing, so the toast stays until Hide is called.
                Invoke(nameof(Hide), (float)HideTimeout.TotalSeconds);
            }

            IsDisplayed = true;
        }

        public void Hide()
        {
            if (controller == null) return;

            IsHiding = true;
            controller.HideToastNotification(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            IsDisplayed = false;
        }

        /// <summary>
        /// Adds 80 for padding on both sides, the label's natural width, the icon plus a 40 gap and
        /// each active button plus a 40 gap. For example, a label of 300, an icon of 48 and a close
        /// button of 48 with the action button off gives 80+300+88+88=556.
        /// </summary>
        private float GetPreferredWidth()
        {
            float PreferredWidth = 0;

            PreferredWidth += 80;

            PreferredWidth += Label.GetTrimmedSize().x;

            PreferredWidth += Image.Width + 40;

            if (closeButton.Active)
            {
                PreferredWidth += closeButton.Width + 40;
            }

            if (actionButton.Active)
            {
                PreferredWidth += actionButton.Width + 40;
            }

            return PreferredWidth;
        }

        public void TrimSize(float maxNotificationWidth = float.MaxValue)
        {
            Image.TrimSize();
            actionButton.SetPreferredWidth();

            // The preferred width is capped both at 1600 and at the caller's limit.
            Width = Mathf.Min(GetPreferredWidth(), 1600f, maxNotificationWidth);

            // This is the space left for the label after padding, gaps, icon and buttons. With the
            // 556 example, 556-80-40-48-88 gives back the label's 300.
            float labelMaxWidth = Width - 80 - 40 - Image.Width 
                - (closeButton.Active ? closeButton.Width + 40 : 0) 
                - (actionButton.Active ? actionButton.Width + 40 : 0);

            float labelHeight = Label.GetTrimmedSize(labelMaxWidth).y;

            // In portrait the label gets the full width less 80 padding, measured against
            // maxNotificationWidth rather than Width. Its height also gains 40 gap plus the 48
            // icon row, because the icon and buttons sit on a row above the text.
            if (maxNotificationWidth < PortraitWidthThreshold)
            {
                labelMaxWidth = maxNotificationWidth - 80;
                labelHeight = Label.GetTrimmedSize(labelMaxWidth).y + 40 + 48;

                portraitLayout = true;
            }
            else
            {
                portraitLayout = false;
            }

            // Adds 80 of vertical padding with a floor of 104. A 30-high label in the normal
            // layout gives max(104, 110) = 110.
            Height = Mathf.Max(104, labelHeight + 80);

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (portraitLayout)
            {
                LayoutChildrenPortrait();
            }
            else
            {
                LayoutChildrenNormal();
            }
        }

        private void LayoutChildrenNormal()
        {
            // The row is centred vertically. The buttons are placed right to left, each one moving
            // the running right edge to 40 left of itself, and the label fills the space left
            // between the icon and that edge.
            Image.CenterY = Height * 0.5f;
            Image.Left = 40;
            float right = Width - 40;

            if (closeButton.Active)
            {
				closeButton.CenterY = Image.CenterY;
                closeButton.Right = right;
                right = closeButton.Left - 40;
            }

            if (actionButton.Active)
            {
                actionButton.CenterY = Image.CenterY;
                actionButton.Right = right;
                right = actionButton.Left - 40;
            }

            // The label is trimmed to the gap between the icon's right edge plus 40 and the
            // running right edge.
            Label.TrimSize(right - (Image.Right + 40));
            Label.CenterY = Image.CenterY;
            Label.Left = Image.Right + 40;
        }

        private void LayoutChildrenPortrait()
        {
            // The icon and the buttons share a top row 40 from the top, while the label is centred
            // horizontally and anchored 40 above the bottom.
            Image.Top = 40;
            Image.Left = 40;

            if (closeButton.Active)
            {
                closeButton.Top = 40;
                closeButton.Right = Width - 40;
            }

            // In portrait the action button takes the top-right spot, moving left of the close
            // button when both are visible.
            if (actionButton.Active)
            {
                actionButton.Top = 40;
                actionButton.Right = closeButton.Active ? closeButton.Left - 40 : Width - 40;
            }

            Label.TrimSize(Width - 80);
            Label.CenterX = Width / 2;
            Label.Bottom = Height - 40;
        }
    }
}
