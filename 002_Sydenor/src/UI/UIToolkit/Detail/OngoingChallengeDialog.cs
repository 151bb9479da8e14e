/*
 * Shows a modal dialog for an ongoing challenge and closes with a Result of join or skip. It
 * displays the challenge's badge, remaining time, racer count, segment progress and experience.
 * The monthly flag picks the header text and the analytics path prefix. Every button and timeout
 * event carries that prefix together with the challenge id. A ten-second timeout starts at once;
 * when it expires, it fires its timeout analytics event before closing the dialog as a skip.
 */
using System;
using System.Linq;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class OngoingChallengeDialog : UitkDialog
    {
        public override VisualElement Root { get; }

        public OngoingChallengeDialog(ChallengeItem challenge, bool monthlyChallenge = false)
        {
            Root = UitkScreensManager.Instance.GetDialogAsset<OngoingChallengeDialog>().Instantiate();
            // Prefix for the analytics event paths; for example, a monthly challenge with id 42
            // reports ongoingmonthlychallengedialog/42/join/clicked when the join button is
            // clicked.
            var analyticsStatePath = monthlyChallenge ? "ongoingmonthlychallengedialog" : "ongoingchallengedialog";
            
            Root.AssertQ<Label>("TitleLabel").text = I18n.Get(monthlyChallenge ? "OngoingMonthlyChallengeDialogHeader" : "OngoingChallengeDialogHeader");
            Root.AssertQ<RemoteImage>("Badge").Url = challenge.LogoUrl;
            Root.AssertQ<RemoteImage>("Blur").Url = challenge.LogoUrl;
            Root.AssertQ<Label>("ChallengeTitle").text = challenge.Title.ToUpper();
            Root.AssertQ<Label>("EndsInLabel").text = I18n.Get("ChallengeTileViewChallengeEndsInLabel", TimeTextHelper.Abbreviate(challenge.DateTo - DateTime.UtcNow));
            Root.AssertQ<Label>("JoinedUsersLabel").text = challenge.RacersCount.ToString();
            // Progress is the number of finished segments over all segments, so 3 finished out of
            // 5 shows 3/5 and an empty segment list shows 0/0.
            Root.AssertQ<Label>("ProgressLabel").text = $"{challenge.ChallengeSegments.Count(x => x.Finished)}/{challenge.ChallengeSegments.Count}";
            Root.AssertQ<Label>("XpLabel").text = challenge.Experience.ToString();
            Root.AssertQ<Button>("JoinButton").Clicked(() => Close(Result.JoinChallenge), $"{analyticsStatePath}/{challenge.Id}/join/clicked");
            Root.AssertQ<Button>("SkipButton").Clicked(() => Close(Result.Skip), $"{analyticsStatePath}/{challenge.Id}/skip/clicked");

            var timeout = Root.AssertQ<TimeoutElement>("TimeoutElement");
            timeout.Set(TimeSpan.FromSeconds(10), () =>
            {
                timeout.FireAnalytics($"{analyticsStatePath}/{challenge.Id}/skip/timeout");
                Close(Result.Skip);
            });
            timeout.Resume();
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
