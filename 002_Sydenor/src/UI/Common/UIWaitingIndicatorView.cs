/*
 * Shows an overlay that takes the size of a target rect, dims it and spins a loading icon. An
 * optional label with a percentage and a cancel button can appear below the icon. SetTarget moves
 * the overlay into the target's hierarchy, and Show and Hide toggle it. LayoutChildren, run after
 * Show marks the layout dirty, sizes it to the target and stacks icon, texts and button. Once
 * OnDestroy has run, Show and Hide do nothing.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common {
    public class UIWaitingIndicatorView : UIView {
        /// <summary>
        /// Degrees added per fixed-update step while visible.
        /// </summary>
        private const float RotationSpeed = 5;

        private UIImage icon;
        private bool isStarted;
        private float rotationPhase;
        private Sprite iconSmall;
        private Sprite iconMedium;
        private Sprite iconLarge;

        private UIRect target;
        private UILabel label;
        private UILabel labelValue;
        public SimpleButton CancelButton;
        private UnityAction cancelAction;
        private MouseOverPointer pointerComponent;
        private bool destroyed;

        public Color SpinnerColor {
            get => icon.Color;
            set => icon.Color = value;
        }

        protected override void Initialize() {
            base.Initialize();

            iconSmall = Resources.Load<Sprite>("Images/Design3/WaitingSpinner/icon-waiting-spinner-small");
            iconMedium = Resources.Load<Sprite>("Images/Design3/WaitingSpinner/icon-waiting-spinner-medium");
            iconLarge = Resources.Load<Sprite>("Images/Design3/WaitingSpinner/icon-waiting-spinner-large");

            icon = Create<UIImage>(transform, "icon");
            icon.RectTransform.pivot = new Vector2(0.5f, 0.5f);

            // Starts hidden; nothing spins until Show.
            Hidden = true;

            BackgroundColor = new Color(0.15f, 0.15f, 0.15f, 0.8f);

            label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.Font = Fonts.Design3.HeadingPro.DoubleBold600;
            label.Color = Colors.Design3.Text.Default;

            labelValue = LabelFactory.Create(transform, 20, FontTypeFace.Proportional);
            labelValue.Font = Fonts.Design3.HeadingPro.DoubleBold600;
            labelValue.Color = Colors.Design3.Text.Default;

            CancelButton = ButtonFactory.Design3.Create(
                transform,
                "CancelButton",
                ButtonStyles.Tertiary.Large,
                I18n.Get("CancelButton"),
                null,
                true
            );

            pointerComponent = this.AddComponent<MouseOverPointer>();
        }

        protected override void Start() {
            isStarted = true;

            // Being the last sibling draws the overlay over the target's other children; Show
            // handles this itself once Start has run.
            if (!Hidden) {
                transform.SetAsLastSibling();
            }
        }

        protected override void OnDestroy() {
            destroyed = true;
        }

        protected virtual void FixedUpdate() {
            if (!Hidden) {
                rotationPhase += RotationSpeed;
                icon.RectTransform.rotation = Quaternion.Euler(0, 0, rotationPhase);
            }
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            Size = target.Size;

            // Position is copied only for buttons, whose overlay sits beside the button rather
            // than inside it.
            if (target is UIButton) {
                Position = target.Position;
            }

            // The corner radius is copied only when the target does not mask children.
            if (target is UIView targetView && !targetView.MaskChildren) {
                CornerRadius = targetView.CornerRadius;
            }

            var iconSize = Mathf.Min(Size.x, Size.y);
            // The larger sprites are used only when the shorter side exceeds twice their width;
            // otherwise the small one is used.
            if (iconSize > iconLarge.rect.width * 2)
                icon.Sprite = iconLarge;
            else if (iconSize > iconMedium.rect.width * 2)
                icon.Sprite = iconMedium;
            else
                icon.Sprite = iconSmall;
            icon.Size = icon.Sprite.rect.size;
            icon.Center = Size / 2;

            if (!string.IsNullOrEmpty(label.Text)) {
                label.Width = Width;
                label.FontSize = 19;
                label.TrimSize();

                // With a label the icon moves up by half the label height, and label and
                // percentage stack below it.
                icon.Top -= label.Height * 0.5f;

                label.CenterX = Width / 2;
                label.Top = icon.Bottom + label.Height * 0.5f;

                labelValue.Size = new Vector2(ParentSize.x, label.Height * 1.5f);
                labelValue.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
                labelValue.CenterX = Width / 2;
                labelValue.Top = label.Bottom + 5;
                labelValue.TextComponent.alignment = TextAlignmentOptions.Center;
            }

            CancelButton.SetPreferredWidth();
            CancelButton.CenterX = Width / 2;
            // The cancel button goes under the icon, or under the percentage when there is a
            // label.
            CancelButton.Top = string.IsNullOrEmpty(label.Text)
                ? icon.Bottom + CancelButton.Height * 0.5f
                : labelValue.Bottom + 5;
        }

        public void SetTarget(UIRect target) {
            this.target = target;

            if (!Hidden) {
                Hide();
            }

            // For a button target, this view's current parent is reparented under the button
            // rather than this view itself.
            if (target is UIButton) {
                transform.parent.SetParent(target.transform);
            } else {
                transform.SetParent(target.transform);
            }

            Position = new Vector2();
        }

        public void SetLabel(string text, float value = 0) {
            text = text.Trim();
            if (label.Text != text) {
                label.Text = text;
                NeedsLayoutChildren = true;
            }

            // The value is a fraction: 0.42 shows "42 %", and zero or less clears the text.
            if (value > 0) {
                labelValue.Text = (value * 100).ToString("0") + " %";
            } else {
                labelValue.Text = "";
            }
        }

        public void Show(UnityAction cancelAction = null) {
            // A second Show while visible with the same cancel action does nothing; a different
            // action rebinds the button.
            if (destroyed || !Hidden && this.cancelAction == cancelAction) {
                return;
            }

            this.cancelAction = cancelAction;
            Hidden = false;
            NeedsLayoutChildren = true;

            if (isStarted) {
                transform.SetAsLastSibling();
            }

            CancelButton.Action = () => cancelAction?.Invoke();
            // The cancel button shows only when a cancel action was given.
            CancelButton.Hidden = cancelAction == null;

            pointerComponent.Pointer = MousePointerType.Sanduhr;
        }

        public void Hide() {
            if (destroyed) {
                return;
            }

            Hidden = true;
        }
    }
}
