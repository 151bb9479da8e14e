/*
 * Sets a SimpleButton's label, icon, background, border, spinner and countdown colors from a
 * ButtonColors set, choosing rest or hover values. Pointer enter turns hover on; pointer exit,
 * click, deselect and disabling turn it off. Each change recolors through RefreshColors and then
 * notifies OnHoverStateChanged. The border, spinner and countdown are only looked up here, never
 * added, so those components call RefreshColors after they are created to pick up their colors.
 */
using System;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Buttons
{
    [RequireComponent(typeof(SimpleButton))]
    public class SimpleButtonHoverColors : SimpleButtonExtension, IPointerEnterHandler, IPointerExitHandler, IDeselectHandler, IPointerClickHandler
    {
        public Action<bool> OnHoverStateChanged;

        private bool hoverState;
        private ButtonColors buttonColors;
        /// <summary>
        /// Nearly transparent; used for both label and icon while HideTextAndIcon is on.
        /// </summary>
        private readonly Color disabledColor = new Color(0f, 0f, 0f, 0.005f);

        private bool textAndIconHidden;

        public ButtonColors ButtonColors
        {
            get => this.buttonColors;
            set
            {
                this.buttonColors = value;
                this.RefreshColors();
            }
        }

        public bool HideTextAndIcon
        {
            get => this.textAndIconHidden;
            set
            {
                if (this.textAndIconHidden == value)
                {
                    return;
                }

                this.textAndIconHidden = value;
                this.RefreshColors();
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Turns off the Button's built-in transition so it does not compete with the colors
            // set here.
            this.GetComponent<Button>().transition = Selectable.Transition.None;
        }

        private void OnDisable()
        {
            this.HoverChanged(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.HoverChanged(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A click ends the hover look even while the pointer is still over the button.
            this.HoverChanged(false);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.HoverChanged(false);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            this.HoverChanged(false);
        }

        public virtual void HoverChanged(bool hoverActive)
        {
            this.hoverState = hoverActive;
            this.RefreshColors();

            this.OnHoverStateChanged?.Invoke(hoverActive);
        }

        public void RefreshColors()
        {
            // Nothing is recolored until ButtonColors is set and the button has a label and an
            // image; setting ButtonColors later applies the current hover state.
            if (this.ButtonColors == null || this.SimpleButton?.Label == null || this.SimpleButton.Image == null)
            {
                return;
            }

            if (this.HideTextAndIcon)
            {
                this.SimpleButton.Label.Color = this.disabledColor;
                this.SimpleButton.Image.Color = this.disabledColor;
            }
            else
            {
                this.SimpleButton.Label.Color = this.hoverState ? this.ButtonColors.Text.Hover : this.ButtonColors.Text.Rest;
                this.SimpleButton.Image.Color = this.hoverState ? this.ButtonColors.Icon.Hover : this.ButtonColors.Icon.Rest;
            }

            // Background and border still follow the hover state while text and icon are hidden.
            this.SimpleButton.BackgroundColor = this.hoverState ? this.ButtonColors.Background.Hover : this.ButtonColors.Background.Rest;

            var border = this.SimpleButton.Border(false);
            if (border)
            {
                border.Color = this.hoverState ? this.ButtonColors.Border.Hover : this.ButtonColors.Border.Rest;
            }

            var spinner = this.SimpleButton.Spinner(false);
            if (spinner)
            {
                // The spinner has a single color with no hover variant.
                spinner.Color = this.ButtonColors.Spinner;
            }

            var countDown = this.SimpleButton.CountDown(false);
            if (countDown)
            {
                // The countdown uses the rest text color in both states.
                countDown.Color = this.ButtonColors.Text.Rest;
            }
        }
    }
}
