/*
 * Handles the actions of the rating dialogs; the stars and feedback dialogs each add their own
 * instance as a component and call these methods from their buttons or rating widget. Ratings are
 * reported through RateboxManager, and dialogs are opened and hidden through RatingDialogFactory
 * and commands on the app dispatcher. A top rating is sent at once and followed by a deep link.
 * Any other rating first goes to the feedback dialog, which sends it with or without text.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Ratebox;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using PeldaRia;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Rating
{
    public class RatingController : AppScreenController
    {
        const int MaxRating = 5;

        /// <summary>
        /// Both services are resolved in Awake, so a call made before Awake would hit null.
        /// </summary>
        RateboxManager rateboxManager = null!;
        Backend.Http.DeepLink.DeepLinkProcessor deepLinkProcessor = null!;

        protected override void Awake()
        {
            base.Awake();

            rateboxManager = IoC.Get<RateboxManager>();
            deepLinkProcessor = IoC.Get<Backend.Http.DeepLink.DeepLinkProcessor>();
        }

        public void Close(Design3Dialog dialog)
        {
            UIController.Instance.AppCommandDispatcher.Dispatch(new HideDialogCommand(dialog));
        }

        public void NotNow(Design3Dialog dialog)
        {
            rateboxManager.DeclineRating();
            Close(dialog);
        }

        public void ShowFeedback(Design3Dialog dialog, int rating)
        {
            Close(dialog);

            // Only a rating equal to MaxRating is sent here. Any other value is not sent yet; it
            // is carried to the feedback dialog, whose buttons send it later.
            if (rating == MaxRating)
            {
                rateboxManager.SendRating(rating);

                const string uri = "com.sydenor";
                const string action = "show-about-app";
                const string param = "animate-rate-button";

                string deepLink = $"{uri}://{action}?{param}=1";
                deepLinkProcessor.ProcessDeepLink(new Uri(deepLink));
            }
            else
            {
                RatingDialogFactory.ShowFeedbackDialog(rating);
            }
        }

        /// <summary>
        /// Unlike SendRating, this also opens the thank-you dialog after closing the current one.
        /// </summary>
        public void SendRatingWithFeedback(Design3Dialog dialog, int rating, string feedback)
        {
            rateboxManager.SendRating(rating, feedback);
            Close(dialog);
            RatingDialogFactory.ShowFinishDialog();
        }

        public void SendRating(Design3Dialog dialog, int rating)
        {
            rateboxManager.SendRating(rating);
            Close(dialog);
        }
    }
}
