/*
 * A round icon button for workout controls that lifts its icon and fades in a tooltip beside it
 * while hovered, and shows only the tooltip when selected by navigation. The hover and select
 * handlers do nothing while the button is not interactable. The Interactable setter resets the
 * hover state before it disables the button. The icon, tooltip text and tooltip layout are set
 * through SetIcon, SetTooltipText and LayoutChildren.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Workout.Training.Controls
{
    public class WorkoutControlButton : SimpleButton
    {
        public bool Interactable {
            get => ButtonComponent.interactable;
            set {
                // Returning early on an unchanged value keeps repeated sets from replaying the
                // exit animation or recolouring the foreground.
                if (value == ButtonComponent.interactable) {
                    return;
                }
            
                // OnPointerExit does nothing once the button is not interactable, so the hover
                // lift and tooltip must be reset here, before interactable is cleared, or they
                // would stay visible on a disabled button.
                if (!value) {
                    OnPointerExit(null);
                }
                ButtonComponent.interactable = value;
                foreground.BackgroundColor = value ? Consts.Colors.Workouts.White : Consts.Colors.Workouts.White24;
            }
        }

        public const float ButtonSize = 64.0f;
        private const float IconSize = 32.0f;

        private const float HoverAnimationDuration = 0.05f;

        private UIImageView foreground;

        private UIView tooltipView;
        private UILabel tooltipLabel;
        
        protected override void Initialize() {
            base.Initialize();
            
            Size = new Vector2(ButtonSize, ButtonSize);
            // A radius of 32 on a 64 by 64 button turns it into a circle.
            SetCornerRadius(IconSize);
            BackgroundColor = Consts.Colors.Workouts.Black16;
            BorderWidth = 1.0f;
            BorderColor = Consts.Colors.Workouts.White64;
            
            foreground = Create<UIImageView>(transform);
            foreground.Size = new Vector2(ButtonSize, ButtonSize);
            foreground.SetCornerRadius(IconSize);
            foreground.BackgroundColor = Consts.Colors.Workouts.White;
            foreground.Image.Color = Consts.Colors.Workouts.Black;
            // A 16-unit inset on each side of the 64-unit foreground leaves a 32-unit icon area.
            foreground.Insets = new Insets(16.0f);

            // The tooltip is a child of the foreground, so it moves with the hover offset applied
            // to the foreground.
            tooltipView = Create<UIView>(foreground.transform);
            tooltipView.BackgroundColor = Consts.Colors.Workouts.Black40;
            tooltipView.SetCornerRadius(4.0f);
            // The tooltip is not a raycast target, so it cannot catch pointer events meant for the
            // button. It starts fully transparent.
            tooltipView.RaycastTarget = false;
            tooltipView.Alpha = 0;
            
            tooltipLabel = LabelFactory.Create(tooltipView.transform, fontSize: 16, font: Consts.Fonts.Workouts.Roboto400);
            tooltipLabel.Color = Consts.Colors.Workouts.White;

            this.AddComponent<MouseOverPointer>();
        }

        public void SetIcon(Sprite sprite) {
            foreground.Sprite = sprite;
        }

        public void SetTooltipText(string text) {
            tooltipLabel.Text = text;
            tooltipLabel.TrimSize();
        }

        protected override void LayoutChildren() {
            // The tooltip is 16 units wider than its trimmed label, which gives 8 units of padding
            // on each side. It is as tall as the icon.
            tooltipView.Size = new Vector2(tooltipLabel.Width + 16.0f, IconSize);
            tooltipLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            tooltipView.Layout(0.0f, 0.5f, 1.0f, 0.5f, 0, 0, 0, 0);
            // This overrides the horizontal position given by Layout and puts the tooltip's right
            // edge 16 units left of the foreground.
            tooltipView.Right = foreground.Left - 16.0f;
        }

        public override void OnPointerEnter(PointerEventData eventData) {
            if (!Interactable) {
                return;
            }
            
            // The foreground moves by (0, -8) over 0.05 seconds while the tooltip fades in.
            // OnPointerExit animates both back.
            foreground.SetPositionAnimated(new Vector2(0.0f, -8.0f), HoverAnimationDuration);
            tooltipView.SetAlphaAnimated(1.0f, HoverAnimationDuration);
        }

        public override void OnPointerExit(PointerEventData eventData) {
            if (!Interactable) {
                return;
            }
            
            foreground.SetPositionAnimated(Vector2.zero, HoverAnimationDuration);
            tooltipView.SetAlphaAnimated(0.0f, HoverAnimationDuration);
        }

        public override void OnSelect(BaseEventData eventData) {
            // The base call runs before the interactable check, so the selection state is always
            // updated. Only the tooltip reaction is skipped.
            base.OnSelect(eventData);
            
            if (!Interactable) {
                return;
            }
            
            tooltipView.SetAlphaAnimated(1.0f, HoverAnimationDuration);
        }

        public override void OnDeselect(BaseEventData eventData) {
            base.OnDeselect(eventData);
            
            if (!Interactable) {
                return;
            }
            
            tooltipView.SetAlphaAnimated(0.0f, HoverAnimationDuration);
        }
    }
}
