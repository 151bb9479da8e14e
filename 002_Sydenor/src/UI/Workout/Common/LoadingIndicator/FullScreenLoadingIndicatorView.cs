/*
 * Covers its area with a dark backdrop and a vertically centred column: a 200 by 200 loading
 * animation, then an optional message and an optional cancel button. SetMessage and
 * SetCancelAction show or hide those parts and request layout. GetContentHeight adds up the
 * visible parts and their spacings, so LayoutChildren can start the column at the offset that
 * centres it.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Workout.Common.LoadingIndicator
{
    /// <summary>Shows general fullscreen loading indicator.</summary>
    public class FullScreenLoadingIndicatorView : UIView
    {
        private const int AnimationSpacing = 24;
        private const int MessageSpacing = 40;
        
        private LoadingIndicatorView loadingIndicatorView;
        private UILabel messageLabel;
        private UIButton cancelButton;
        
        /// <inheritdoc/>
        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Black80;

            loadingIndicatorView = Create<LoadingIndicatorView>(transform);
            loadingIndicatorView.name = "loadingIndicatorView";
            loadingIndicatorView.Size = new Vector2(200, 200);
            
            messageLabel = LabelFactory.Design3.Create(transform, "messageLabel", LabelStyles.Text24ExtraBold, Colors.Workouts.White);
            // Overflow mode keeps long messages from wrapping onto more lines.
            messageLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            messageLabel.Hidden = true;
            
            cancelButton = ButtonFactory.Workouts.CreateJonquil(transform, I18n.Get("CancelButton"), null, ButtonSize.Plain, global::Sydenor.UI.Common.Factories.ButtonFactory.Workouts.ButtonStyle.Plain, iconPosition: global::PeldaRia.UI.IconPosition.Left);
            cancelButton.name = "cancelButton";
            cancelButton.Hidden = true;
        }

        /// <summary>
        /// Setups cancel action and turns cancel button visibility for non-null <see cref="action"/> only.
        /// </summary>
        /// <param name="action">Optional cancel action.</param>
        public void SetCancelAction(global::System.Action action)
        {
            // Cleared first so repeated calls replace the previous action instead of adding to it.
            cancelButton.OnClick.RemoveAllListeners();

            if (action != null)
            {
                cancelButton.OnClick.AddListener(new UnityAction(action));
                cancelButton.Hidden = false;
            }
            else
            {
                cancelButton.Hidden = true;
            }

            NeedsLayoutChildren = true;
        }

        public void SetMessage(string text)
        {
            messageLabel.Text = text;
            messageLabel.Hidden = string.IsNullOrEmpty(text);
            // Resized after the text changes so its height is current when the content height is
            // summed.
            messageLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        public UIButton GetCancelButton()
        {
            return cancelButton;
        }

        private float GetContentHeight()
        {
            var height = loadingIndicatorView.Height;

            // The spacing after the animation is counted only when something follows it.
            if (!messageLabel.Hidden || !cancelButton.Hidden)
            {
                height += AnimationSpacing;
            }

            if (!messageLabel.Hidden)
            {
                height += messageLabel.Height;
            }

            if (!cancelButton.Hidden)
            {
                height += cancelButton.Height;
            }

            // The gap between message and button is counted only when both are shown.
            if (!messageLabel.Hidden && !cancelButton.Hidden)
            {
                height += MessageSpacing;
            }

            return height;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float centerX = Width / 2f;
            // Example: with a 30-high message and a 48-high button, the content is 200 + 24 + 30 +
            // 48 + 40 = 342, so in a 1080-high view the animation starts at 369.
            float top = (Height - GetContentHeight()) / 2f;
            
            loadingIndicatorView.CenterX = centerX;
            loadingIndicatorView.Top = top;
            
            // If the message is hidden, the button takes this position directly, matching the
            // single 24 gap counted in GetContentHeight.
            top = loadingIndicatorView.Bottom + AnimationSpacing;
            
            if (!messageLabel.Hidden)
            {
                messageLabel.CenterX = centerX;
                messageLabel.Top = top;

                top = messageLabel.Bottom + MessageSpacing;
            }
            
            if (!cancelButton.Hidden)
            {
                cancelButton.CenterX = centerX;
                cancelButton.Top = top;
            }
        }
    }
}
