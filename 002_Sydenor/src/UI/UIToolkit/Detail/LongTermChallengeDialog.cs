/*
 * Builds a modal dialog that shows a long-term challenge and closes with a Result telling the
 * caller whether to join it or skip it. The constructor instantiates the dialog asset and fills
 * its labels and image from the challenge data. It also wires both buttons to Close. The joined
 * flag switches the title, the description text and the skip button caption. When the user has not
 * joined, a ten-second timeout closes the dialog as a skip, and Escape counts as a skip in every
 * case.
 */
using System;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class LongTermChallengeDialog : UitkDialog
    {
        public override VisualElement Root { get; }

        public LongTermChallengeDialog(LongTermChallengeData challenge, bool joined)
        {
            Root = UitkScreensManager.Instance.GetDialogAsset<LongTermChallengeDialog>().Instantiate();
            
            Root.AssertQ<Label>("TitleLabel").text = joined ? I18n.Get("LongTermChallengeDialogJoinedTitle") : I18n.Get("LongTermChallengeDialogTitle");
            // Passes null when the user has not joined, so SetTextOrHide decides how that empty
            // case is shown.
            Root.AssertQ<Label>("Description").SetTextOrHide(joined ? I18n.Get("LongTermChallengeDialogJoinedDescription") : null);
            Root.AssertQ<Label>("ChallengeTitle").text = challenge.Title.ToUpper();
            Root.AssertQ<RemoteImage>("Image").Url = challenge.ImageUrl;
            // The remaining span is measured against DateTime.UtcNow, so EndDate is treated as a
            // UTC time, and an end date already passed gives a negative TimeSpan.
            Root.AssertQ<Label>("EndsInLabel").text = I18n.Get("ChallengeTileViewChallengeEndsInLabel", TimeTextHelper.Abbreviate(challenge.EndDate - DateTime.UtcNow));
            Root.AssertQ<Label>("JoinedUsersLabel").text = challenge.RegisteredUsersCount.ToString();
            Root.AssertQ<Button>("JoinButton").Clicked(() => Close(Result.JoinChallenge));
            var skipButton = Root.AssertQ<Button>("SkipButton");
            skipButton.Clicked(() => Close(Result.Skip));
            skipButton.text = joined ? I18n.Get("LongTermChallengeDialogRideAnywayButton").ToUpper() : I18n.Get("LongTermChallengeDialogSkipButton").ToUpper();
            // Only the not-joined case closes by itself; a joined user keeps the dialog open until
            // they press a button or Escape.
            if (!joined)
            {
                var timeout = Root.AssertQ<TimeoutElement>("TimeoutElement");
                timeout.Set(TimeSpan.FromSeconds(10), () => Close(Result.Skip));
                timeout.Resume();
            }
        }

        public enum Result
        {
            JoinChallenge,
            Skip,
        }

        public override void OnEscape()
        {
            Close(Result.Skip);
        }
    }
}
