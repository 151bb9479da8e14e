/*
 * Shows the feedback step of the rating flow: a multi-line text field capped at 200 characters, a
 * live character counter and two buttons. Send passes the stored Rating and the typed text to a
 * RatingController added in Awake, which sends both and opens the thank-you dialog. The
 * cancel-styled button sends the rating alone and closes the dialog. Initialize builds the
 * controls, SetPreferredSize and LayoutChildren fit the text field under the message, and a view
 * event is sent in Start.
 */
#nullable enable

using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Rating
{
    public class RatingFeedbackDialog : Design3Dialog, IAddressableAnalyticView
    {
        UIInputField feedbackInput = null!;

        RatingController controller = null!;

        Buttons.SimpleButton sendButton = null!;
        Buttons.SimpleButton declineButton = null!;

        UILabel letterCount = null!;

        IUiAnalyticsManager uiAnalyticsManager = null!;
        
        const string AnalyticsViewName = "rating-feedback-dialog";

        const int MaxLetterCount = 200;

        const string CloseButtonName = "close";
        const string SendButtonName = "send";

        /// <summary>
        /// Set by RatingDialogFactory after creation; the value is read only inside the button
        /// actions, so whatever is stored at click time is what gets sent.
        /// </summary>
        public int Rating = 0;

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<RatingController>();
            uiAnalyticsManager = Caliburn.Micro.IoC.Get<IUiAnalyticsManager>();
        }

        protected override void Update()
        {
            base.Update();

            // letterCount stays null until Initialize runs, and feedbackInput is created just
            // before it there, so this check also guards the Text read. The counter is rewritten
            // every frame, for example "37 / 200", then re-trimmed, and the layout is flagged so
            // its position follows the new size.
            if(letterCount != null)
            {
                letterCount.Text = $"{feedbackInput.Text.Length} / {MaxLetterCount}";
                letterCount.TrimSize(200);
                NeedsLayoutChildren = true;
            }
        }

        protected override void Start()
        {
            base.Start();
            uiAnalyticsManager.SendView(this);
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Get("RatingFeedback"));
            SetMessage(I18n.Get("RatingFeedbackDescription"));
            messageLabel.HorizontalAlignment = HorizontalAlignmentOptions.Center;

            feedbackInput = InputFieldFactory.Design3.Create(transform, "feedbackInput", InputFieldStyles.NormalBold, placeholder: I18n.Get("RatingFeedbackPlaceholder"));
            feedbackInput.BorderColor = Consts.Colors.Design3.Border.Default;
            feedbackInput.Size = new Vector2(760f, 200f);
            feedbackInput.InputFieldComponent.lineType = TMP_InputField.LineType.MultiLineNewline;
            // The character limit keeps the counter's first number from going past MaxLetterCount.
            feedbackInput.InputFieldComponent.characterLimit = MaxLetterCount;
            feedbackInput.InputFieldComponent.textComponent.verticalAlignment = VerticalAlignmentOptions.Middle;

            letterCount = LabelFactory.Design3.Create(transform, "letterCount", LabelStyles.Text24, Consts.Colors.Design3.Text.Muted);
            letterCount.Alignment = TextAnchor.MiddleRight;

            sendButton = AddButton(I18n.Get("RatingSend"), action: () => controller.SendRatingWithFeedback(this, Rating, feedbackInput.Text), style: DialogActionStyle.Default, id: SendButtonName);
            declineButton = AddButton(I18n.Get("RatingCancel"), action: () => controller.SendRating(this, Rating), style: DialogActionStyle.Cancel, id: CloseButtonName);
            ButtonFactory.Design3.Style(declineButton, ButtonStyles.Tertiary.XLarge);
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            // Grows the base dialog height by the text field plus one spacing, which matches the
            // gap LayoutChildren leaves above the field.
            Height += feedbackInput.Height + VerticalSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            feedbackInput.Top = messageLabel.Bottom + VerticalSpacing;
            feedbackInput.CenterX = messageLabel.CenterX;

            // The counter sits in the field's bottom-right corner, 5 units in from its right edge.
            letterCount.Right = feedbackInput.Right - 5f;
            letterCount.Bottom = feedbackInput.Bottom;
        }

        public IAddressableViewAnalyticsData AnalyticPath =>
            new ViewAddressableViewAnalyticsData(AnalyticsViewName);

        public override void UpdateNavigation(UINavigation navigation)
        {
            base.UpdateNavigation(navigation);
            // The input is the default node, and Down from it reaches Send. The two buttons point
            // Left and Right at each other, while both Up and Down lead back to the input.
            var inputNavigation = navigation.Add(feedbackInput.InputFieldComponent);
            var rateButton = navigation.Add(sendButton.ButtonComponent);
            var declineButtonNavButton = navigation.Add(declineButton.ButtonComponent);

            navigation.Default = inputNavigation;
            inputNavigation.Down(rateButton);

            rateButton
                .Up(inputNavigation)
                .Down(inputNavigation)
                .Left(declineButtonNavButton)
                .Right(declineButtonNavButton);

            declineButtonNavButton
                .Up(inputNavigation)
                .Down(inputNavigation)
                .Left(rateButton)
                .Right(rateButton);

            // Update topology
            navigation.UpdateTopology();
        }
    }
}
