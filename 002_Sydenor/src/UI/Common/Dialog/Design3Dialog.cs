/*
 * Builds a dialog view with an optional title, an optional message, a row of buttons and an
 * optional close button, then sizes and lays them out. Callers set the title, message and buttons
 * first. SetPreferredSize then computes Width and Height from the active buttons and the label
 * heights, and LayoutChildren places the labels at the top and the buttons along the bottom.
 * Adding buttons or changing the close button invokes NeedsNavigationUpdate, so the owner can call
 * UpdateNavigation to rebuild the focus graph. Setting CancelAction creates the close button on
 * first use and shows it only while an action is set; Escape and the default cancel button both go
 * through that action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Events;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using TMPro;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Common.Dialog
{
    public class Design3Dialog : UIView, INavigableDialog, IEscapeHandler
    {
        protected float TitleSubtitleSpacing { get; set; } = 16f;
        protected float VerticalSpacing { get; set; } = 40f;
        protected float ButtonSpacing { get; set; } = 24f;
        protected float DefaultWidth { get; set; } = 840;
        /// <summary>
        /// Applies only to buttons created by the Func&lt;Task&gt; overload of AddButton; a lone
        /// button later gets its MaxWidth raised to the full inner width in LayoutChildren.
        /// </summary>
        private const float MaxButtonWidth = 500f;

        /// <summary>
        /// Padding used by both SetPreferredSize and LayoutChildren, so the two must agree on it.
        /// </summary>
        protected Insets Insets { get; set; } = new Insets(40.0f);
        /// <summary>
        /// Order here is the left-to-right order in both layout and navigation. Sizing and layout
        /// skip inactive buttons, while UpdateNavigation adds every entry.
        /// </summary>
        public List<SimpleButton> Buttons { get; } = new List<SimpleButton>();

        public enum VerticalAlignment
        {
            Center,
            Top
        }

        /// <summary>
        /// Null lets Design3DialogsView fall back to its default overlay color.
        /// </summary>
        public virtual Color? CustomOverlayColor => null;
        /// <summary>
        /// Read by Design3DialogsView to either center the dialog or pin its top edge near the top
        /// of the overlay.
        /// </summary>
        public virtual VerticalAlignment Alignment { get; set; } = VerticalAlignment.Center;

        public virtual bool BlockEscape => true;

        private SimpleButton closeButton;
        private Action cancelAction;

        /// <summary>
        /// The setter always runs UpdateCloseButton, so assigning null hides the close button and
        /// assigning any action creates or shows it.
        /// </summary>
        public Action CancelAction
        {
            get => this.cancelAction;
            set
            {
                this.cancelAction = value;
                UpdateCloseButton();
            }
        }

        /// <summary>
        /// Returns null both when no close button was ever created and when it is inactive, so
        /// callers need a single null check.
        /// </summary>
        public SimpleButton CloseButton => this.closeButton != null && this.closeButton.Active ? this.closeButton : null;

        protected UILabel titleLabel;
        protected UILabel messageLabel;

        //It is necessary to update the navigation of the component (inform the big boss)
        public Action NeedsNavigationUpdate;

        /// <summary>
        /// Besides making Escape and the close button hide the dialog, this shows the close button
        /// through the CancelAction setter.
        /// </summary>
        public void SetCancellable()
        {
            CancelAction = () =>
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new HideDialogCommand(this));
            };
        }

        /// <summary>
        /// Creates the label on the first call and only replaces its text after that. Height is
        /// recomputed only by SetPreferredSize, not by the layout flag set here.
        /// </summary>
        public void SetTitle(string title)
        {
            if (titleLabel == null)
            {
                this.titleLabel = CreateTitleLabel(title);
            }
            else
            {
                this.titleLabel.Text = title;
            }

            NeedsLayoutChildren = true;
        }

        public void SetMessage(string title)
        {
            if (messageLabel == null)
            {
                this.messageLabel = CreateMessageLabel(title);
            }
            else
            {
                this.messageLabel.Text = title;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The icon is loaded from Resources only when iconUrl is given. The label truncates with
        /// an ellipsis instead of widening the button past MaxButtonWidth.
        /// </summary>
        public SimpleButton AddButton(string text, Func<Task> asyncAction, Styles.ButtonStyle style, string iconUrl = null)
        {
            var button = ButtonFactory.Design3.Create(transform, text + "_button", style, text,
                iconUrl != null ? Resources.Load<Sprite>(iconUrl) : null, true,
                asyncAction: asyncAction);

            button.Label.OverflowMode = TextOverflowModes.Ellipsis;
            button.MaxWidth = MaxButtonWidth;

            this.Buttons.Add(button);

            NeedsLayoutChildren = true;
            NeedsNavigationUpdate?.Invoke();

            return button;
        }

        /// <summary>
        /// Goes through the virtual CreateButton, so subclasses can restyle these buttons.
        /// </summary>
        public SimpleButton AddButton(DialogAction buttonAction)
        {
            var button = CreateButton(buttonAction);

            this.Buttons.Add(button);

            NeedsLayoutChildren = true;
            NeedsNavigationUpdate?.Invoke();

            return button;
        }

        public SimpleButton AddButton(string buttonText, DialogActionStyle style = DialogActionStyle.Default, Action action = null, string id = null)
        {
            return AddButton(new DialogAction(buttonText, style, action, id));
        }

        /// <summary>
        /// With no custom action, the button runs DefaultCancelButtonAction, which decides at click
        /// time between CancelAction and a plain hide.
        /// </summary>
        public SimpleButton AddCancelButton(string text, Action customCancelAction = null)
        {
            return AddButton(
                new DialogAction(text, DialogActionStyle.Cancel, customCancelAction ?? DefaultCancelButtonAction, "cancelButton"));
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.BackgroundColor = Colors.Design3.Background.Subtle;
        }

        protected virtual UILabel CreateTitleLabel(string text)
        {
            var label = LabelFactory.Design3.Create(transform, "titleLabel",
                LabelStyles.Text32ExtraBold.With(alignment: TextAnchor.MiddleCenter),
                Colors.Design3.Text.Default, text);
            label.OverflowMode = TextOverflowModes.Ellipsis;
            return label;
        }

        protected virtual UILabel CreateMessageLabel(string text)
        {
            var label = LabelFactory.Design3.Create(transform, "messageLabel",
                LabelStyles.Text24Bold.With(alignment: TextAnchor.MiddleCenter),
                Colors.Design3.Text.Muted, text);
            label.OverflowMode = TextOverflowModes.Ellipsis;

            return label;
        }

        /// <summary>
        /// Any style not matched falls back to the accent look, the same as Default. The click
        /// lambda tolerates an action with a null callback.
        /// </summary>
        protected virtual SimpleButton CreateButton(DialogAction action)
        {
            var style = action.Style switch
            {
                DialogActionStyle.Default => ButtonStyles.Accent.XLarge,
                DialogActionStyle.Cancel => ButtonStyles.Secondary.XLarge,
                DialogActionStyle.Destructive => ButtonStyles.Destructive.XLarge,
                _ => ButtonStyles.Accent.XLarge
            };

            return ButtonFactory.Design3.Create(transform, $"{action.Name}Button", style, action.Title, null, true,
                () => { action.Action?.Invoke(); });
        }

        /// <summary>
        /// Width example, taking leftRight as 80: active buttons 300 and 200 wide give
        /// (300+24)+(200+24)-24+80 = 604, and Max(840, 604) keeps 840. With no active buttons the
        /// sum is 56, so DefaultWidth wins. Height adds topBottom, each label, the 16 gap only when
        /// both labels exist, the tallest button, and the 40 gap only when a label sits above the
        /// buttons.
        /// </summary>
        public virtual void SetPreferredSize()
        {
            var buttons = this.Buttons.Where(x => x.Active).ToList();
            buttons.ForEach(x => x.SetPreferredSize());

            var buttonsWidth = buttons.Sum(x => x.Width + ButtonSpacing) - ButtonSpacing + Insets.leftRight;
            this.Width = Mathf.Max(DefaultWidth, buttonsWidth);

            var innerWidth = Width - Insets.leftRight;
            var height = Insets.topBottom;

            if (titleLabel != null)
            {
                // Fits the label to the inner width before its Height is read, so wrapped text
                // counts toward the dialog height.
                titleLabel.TrimSize(innerWidth);
                height += titleLabel.Height;
            }

            if (messageLabel != null)
            {
                messageLabel.TrimSize(innerWidth);
                height += messageLabel.Height;
                height += titleLabel != null ? TitleSubtitleSpacing : 0;
            }

            if (buttons.Count > 0)
            {
                height += buttons.Max(x => x.Height);
                height += titleLabel != null || messageLabel != null ? VerticalSpacing : 0;
            }

            this.Height = height;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (titleLabel != null)
            {
                titleLabel.TrimSize(Width - Insets.leftRight);
                titleLabel.Position = new Vector2(Insets.left, Insets.top);
            }

            if (messageLabel != null)
            {
                messageLabel.TrimSize(Width - Insets.leftRight);
                messageLabel.Left = Insets.left;
                // The gap under the title is a fixed 16 here, independent of TitleSubtitleSpacing.
                messageLabel.Top = titleLabel == null ? Insets.top : titleLabel.Bottom + 16f;
            }

            var buttons = this.Buttons.Where(x => x.Active).ToList();
            // A lone button may grow to the full inner width; it is then centered horizontally and
            // its bottom sits on the bottom inset.
            if (buttons.Count == 1)
            {
                var button = buttons[0];

                button.MaxWidth = Width - Insets.leftRight;
                button.SetPreferredSize();

                button.Bottom = Height - Insets.bottom;
                button.CenterX = Width / 2f;
            }
            else if (buttons.Count > 1)
            {
                // Equal-share width. With Width 840, leftRight 80 and three buttons: (840 - 80 -
                // 2*24) / 3 ≈ 237.3. Buttons are stretched to this width only if it is at least as
                // wide as the widest button.
                var buttonWidth = (Width - Insets.leftRight - (buttons.Count - 1) * ButtonSpacing) / buttons.Count;
                var maxButtonWidth = buttons.Max(x => x.Width);

                var left = Insets.left;

                if (buttonWidth >= maxButtonWidth)
                {
                    foreach (var button in buttons)
                    {
                        button.SetPreferredSize();
                        button.Width = buttonWidth;
                        button.Bottom = Height - Insets.bottom;
                        button.Left = left;

                        left += button.Width + ButtonSpacing;
                    }
                }
                else
                {
                    // Otherwise buttons keep their own widths and the leftover space becomes equal
                    // gaps. For example, widths 200, 300 and 150 in 760 give gaps of (760 - 650) /
                    // 2 = 55.
                    var buttonsWidth = buttons.Sum(x => x.Width);
                    var space = (Width - Insets.leftRight - buttonsWidth) / (buttons.Count - 1);

                    foreach (var button in buttons)
                    {
                        button.SetPreferredSize();
                        button.Bottom = Height - Insets.bottom;
                        button.Left = left;

                        left += button.Width + space;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no CancelAction is set.
        /// </summary>
        public virtual void OnEscape()
        {
            this.CancelAction?.Invoke();
        }

        /// <summary>
        /// Rebuilds the graph from scratch. Focus defaults to the last button. Neighbours are
        /// linked left and right, with the first and last handled outside the loop: with two
        /// buttons the loop does not run and only those two links are made, and one button gets no
        /// links. The close button sits above all buttons and points down to the last one, and it
        /// becomes the default when there are no buttons.
        /// </summary>
        public virtual void UpdateNavigation(UINavigation navigation)
        {
            if (navigation == null)
            {
                return;
            }

            navigation.Deselect();
            navigation.Clear();

            var buttonNodes = this.Buttons
                .Select(button => navigation.Add(button.ButtonComponent))
                .ToList();

            var lastButton = buttonNodes.LastOrDefault();
            navigation.Default = lastButton;

            if (buttonNodes.Count > 1)
            {
                for (var i = 1; i < buttonNodes.Count - 1; i++)
                {
                    buttonNodes[i].Left(buttonNodes[i - 1]).Right(buttonNodes[i + 1]);
                }

                buttonNodes.First().Right(buttonNodes[1]);
                buttonNodes.Last().Left(buttonNodes[^2]);
            }

            if (this.closeButton != null && this.closeButton.Active)
            {
                var close = navigation.Add(closeButton.ButtonComponent);
                close.Down(lastButton);

                buttonNodes.ForEach(x => x.Up(close));

                navigation.Default = lastButton ?? close;
            }

            navigation.UpdateTopology();
        }

        /// <summary>
        /// The button is created only once. Its click lambda reads the field at click time, so
        /// later CancelAction changes take effect without recreating it.
        /// </summary>
        private void UpdateCloseButton()
        {
            if (this.closeButton == null)
            {
                this.closeButton = ButtonFactory.Design3.Create(transform, "closeButton", ButtonStyles.Close.LargeLight,
                    null, Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"), true,
                    () => { this.cancelAction?.Invoke(); });
            }
            
            this.closeButton.Active = this.cancelAction != null;
            this.NeedsLayoutChildren = true;
            this.NeedsNavigationUpdate?.Invoke();
        }

        /// <summary>
        /// Checked at click time: a set CancelAction wins, otherwise the dialog is hidden directly.
        /// </summary>
        private void DefaultCancelButtonAction()
        {
            if (this.cancelAction != null)
            {
                this.CancelAction();
            }
            else
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new HideDialogCommand(this));
            }
        }
    }
}
