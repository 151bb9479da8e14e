/*
 * Shows the user's FTP on the title/value card with an edit icon button at the right edge. The
 * button's width is added after the label width.
 */
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.Workout.Content.Widgets {
    public class FtpButtonWidget : ActionButtonsWidget {
        
        public SimpleButton EditButton { get; private set; }
        /// <summary>
        /// Each assignment adds another click handler instead of replacing the previous one.
        /// </summary>
        public System.Action EditAction {
            set => EditButton.Action += value;
        }

        protected override void Initialize() {
            base.Initialize();
            EditButton = ButtonFactory.Design3.Create(transform, "EditButton", ButtonStyles.Tertiary.XLargeRoundIcon,
                icon: Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-edit"));
        }

        public override void SetPreferredSize() {
            base.SetPreferredSize();
            Width += Space + EditButton.Width;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            EditButton.CenterY = Height * 0.5f;
            EditButton.Right = Width - RightInset;
        }
    }
}
