/*
 * Holds the text, image, buttons and close-button analytics id that a marketing dialog shows.
 * Values are filled once through the nested Builder and are read-only from outside. Each With call
 * stores one value and returns the same builder, so the calls chain. Build copies whatever was
 * stored into a new view model and leaves any unset part null. The two static factories pick
 * localized strings and build ready-made dialogs for limited subscription access and for a newly
 * started challenge stage.
 */
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Common.Dialog.Marketing
{
    /// <summary>
    /// Setters are private, so only Build assigns these properties, through its object initializer.
    /// A later With call on the same builder does not alter a view model that was already built.
    /// </summary>
    public class BasicMarketingDialogViewModel : IMarketingDialogViewModel
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string ImageUrl { get; private set; }
        public MarketingButtonViewModel PrimaryButton { get; private set; }
        public MarketingButtonViewModel SecondaryButton { get; private set; }
        /// <summary>
        /// This stays null when the builder was never given an id, and IconMarketingDialog then
        /// leaves the close button's analytics untouched.
        /// </summary>
        public AnalyticsComponentButtonId CloseButtonAnalyticsId { get; private set; }

        /// <summary>
        /// isPaused switches both the button label and the message between a resume wording and a
        /// buy or upgrade wording. The title, the image and both analytics ids are the same in
        /// either case. No secondary button is set, so it stays null.
        /// </summary>
        public static BasicMarketingDialogViewModel CreateLimitedAccessDialog(bool isPaused)
        {
            string buttonTitle = isPaused ? I18n.Get("ResumeSubscriptionTitle") : I18n.Dashboard.Get("subscriptionButtonUpgradeText");
            string message = isPaused ? I18n.Get("ResumeSubscriptionMessage") : I18n.Get("BuySubscriptionMessage");
            return new Builder().WithTitle(I18n.Dashboard.Get("subscriptionLimitedAccessDialogSubscriptionExpired"))
                                .WithMessage(message)
                                .WithImageUrl($"{AppConfig.CdnUrl}/AppDialogImages/limited_access_dialog_picture.jpg")
                                .WithPrimaryButton(new MarketingButtonViewModel(buttonTitle, DialogActionStyle.Default, 
                                    analyticId: new AnalyticsComponentButtonId("LimitedAccessDialog_BuyButton", "MarketingDialog_LimitedAccessDialog_BuyButton")))
                                .WithAnalyticsCloseButton(new AnalyticsComponentButtonId("LimitedAccessDialog_CloseButton", "MarketingDialog_LimitedAccessDialog_CloseButton"))
                                .Build();
        }
        
        /// <summary>
        /// distanceTarget is passed as a format argument to the title string, and the image URL
        /// comes from the caller. The primary button has no analytics id, so the dialog creates a
        /// plain action for it, and no close-button analytics id is set.
        /// </summary>
        public static BasicMarketingDialogViewModel CreateGlobalChallengeStageStartedDialog(string imageUrl, string distanceTarget)
        {
            return new Builder().WithTitle(I18n.Get("GlobalChallengeStagePopupTitle", distanceTarget))
                .WithMessage(I18n.Get("GlobalChallengeStagePopupMessage"))
                .WithImageUrl(imageUrl)
                .WithPrimaryButton(new MarketingButtonViewModel(
                                       I18n.Get("GLobalChallengeNewStagePopupButton"),
                                       DialogActionStyle.Default))
                .Build();
        }

        /// <summary>
        /// Mutable collector for one dialog. Calling the same With method twice keeps the last
        /// value.
        /// </summary>
        public class Builder
        {
            private string title;
            private string message;
            private string imageUrl;
            private MarketingButtonViewModel primaryButton;
            private MarketingButtonViewModel secondaryButton;
            private AnalyticsComponentButtonId closeButtonAnalyticsId;
            
            public Builder WithTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder WithMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder WithImageUrl(string imageUrl)
            {
                this.imageUrl = imageUrl;
                return this;
            }

            public Builder WithPrimaryButton(MarketingButtonViewModel primaryButton)
            {
                this.primaryButton = primaryButton;
                return this;
            }

            public Builder WithSecondaryButton(MarketingButtonViewModel secondaryButton)
            {
                this.secondaryButton = secondaryButton;
                return this;
            }

            public Builder WithAnalyticsCloseButton(AnalyticsComponentButtonId closeButtonAnalyticsId)
            {
                this.closeButtonAnalyticsId = closeButtonAnalyticsId;
                return this;
            }

            /// <summary>
            /// Nothing is validated, so a dialog without a title or buttons still builds. Calling
            /// Build again gives a separate instance that holds the same button references.
            /// </summary>
            public BasicMarketingDialogViewModel Build()
            {
                return new BasicMarketingDialogViewModel
                {
                    Title = title,
                    Message = message,
                    ImageUrl = imageUrl,
                    PrimaryButton = primaryButton,
                    SecondaryButton = secondaryButton,
                    CloseButtonAnalyticsId = closeButtonAnalyticsId
                };
            }
        }
    }
}
