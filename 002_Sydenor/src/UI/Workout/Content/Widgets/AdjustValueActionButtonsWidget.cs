/*
 * Extends the title/value card with minus and plus round icon buttons on its right edge, minus to
 * the left of plus. Handlers are attached through write-only properties, which need Initialize to
 * have created the buttons. GetSelectables hands both buttons to navigation in on-screen order.
 */
using System.Collections.Generic;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Content.Widgets {
    public class AdjustValueActionButtonsWidget : ActionButtonsWidget {
        private const float ButtonSpacing = 16;
        SimpleButton plusButton, minusButton;

        /// <summary>
        /// Assigning adds to the button's handler instead of replacing it, so setting it twice runs
        /// both handlers.
        /// </summary>
        public System.Action PlusAction {
            set => plusButton.Action += value;
        }
        public System.Action MinusAction {
            set => minusButton.Action += value;
        }
        public System.Action PlusHoldAction {
            set => plusButton.HoldDownAction(value);
        }
        public System.Action MinusHoldAction {
            set => minusButton.HoldDownAction(value);
        }

        protected override void Initialize() {
            base.Initialize();
            plusButton = ButtonFactory.Design3.Create(transform, "plusButton", ButtonStyles.Tertiary.XLargeRoundIcon,
                icon: Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-plus"));
            minusButton = ButtonFactory.Design3.Create(transform, "minusButton",
                ButtonStyles.Tertiary.XLargeRoundIcon,
                icon: Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-minus"));
        }

        public override void SetPreferredSize() {
            base.SetPreferredSize();
            // Adds the gap after the labels, both button widths and the 16 between them to the
            // width the labels need.
            Width += Space + plusButton.Width + ButtonSpacing + minusButton.Width;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            plusButton.CenterY = minusButton.CenterY = Height * 0.5f;
            plusButton.Right = Width - RightInset;
            // Minus sits 16 to the left of plus, which is pinned to the right inset.
            minusButton.Right = plusButton.Left - ButtonSpacing;
        }

        public List<Selectable> GetSelectables() {
            return new List<Selectable> {
                minusButton.ButtonComponent,
                plusButton.ButtonComponent
            };
        }
    }
}
