/*
 * Fills one row of an event leaderboard from a UI Toolkit template and an entry view model. The
 * row shows avatar, flag, level badge, name, gender, finish time, gap to the winner and rank. The
 * constructor finds each named element, and a missing one fails its AssertQ lookup. It hides the
 * friend, add-friend, spinner and requested elements, then SetState reveals at most one of the
 * friend indicator and the add-friend button. Clicking add-friend swaps the button for a spinner
 * and ends on the requested indicator, or on the button again if the request fails.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Sys;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Threading;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary.EventLeaderboard
{
    public class LeaderboardEntry: UitkTemplateScript
    {
        private const string FriendBackgroundColorClass = "background-jonquil-yellow-subtle";
        private const string CurrentUserBackgroundColorClass = "background-subtle";
        
        private readonly VisualElement rankVE;
        private readonly Button addFriendButton;
        private readonly LoadingSpinner loadingSpinner;
        private readonly VisualElement friendIndicator;
        private readonly VisualElement requestedIndicator;

        public LeaderboardEntry(VisualElement root, ActivitySummaryEventLeaderboardEntryViewModel entry, Func<string, Task> addFriendAction): base(root)
        {
            RemoteImage avatarImage = root.AssertQ<RemoteImage>("ProfileImage");
            VisualElement countryFlagImage = root.AssertQ("Flag");
            RemoteImage careerLevelImage = root.AssertQ<RemoteImage>("LevelImage");
            Label userName = root.AssertQ<Label>("NameLabel");
            Label userGender = root.AssertQ<Label>("GenderLabel");
            Label resultTime = root.AssertQ<Label>("TimeLabel");
            Label gap = root.AssertQ<Label>("GapLabel");
            rankVE = root.AssertQ("Rank");
            friendIndicator = root.AssertQ("FriendIndicator");
            // Every state element starts hidden, so only the one SetState picks is visible.
            friendIndicator.SetDisplay(false);
            addFriendButton = root.AssertQ<Button>("AddFriendButton");
            // The lambda reads the entry's uid at click time and hands the returned task to
            // AsyncCall.
            addFriendButton.clicked += () => AddFriendButtonClicked(addFriendAction, entry.FirebaseUid).AsyncCall();

            addFriendButton.SetDisplay(false);
            loadingSpinner = root.AssertQ<LoadingSpinner>("LoadingSpinner");
            loadingSpinner.SetDisplay(false);
            requestedIndicator = root.AssertQ("RequestedIndicator");
            requestedIndicator.SetDisplay(false);

            SetState(entry.IsFriend, entry.IsCurrentUser);
            SetRank(entry.Position);
            avatarImage.Url = entry.AvatarUrl;
            careerLevelImage.Url = entry.CareerLevelBadgeUrl;
            userName.text = entry.Username;

            Image flag = new Image();
            flag.sprite = CountryFlagImage.CreateSprite(entry.CountryCode);        
            countryFlagImage.Add(flag);
            // Any gender value other than Male uses the GenderFemale key.
            userGender.text = I18n.Get(entry.Gender == Backend.User.UserGender.Male ? "GenderMale" : "GenderFemale");

            resultTime.text = TimeFormatter.Format(entry.EventResultTime.TotalSeconds, TimeFormat.Style5);
            if(entry.IsWinner)
            {
                // Hiding by visibility keeps the label's space in the layout, so the rows stay
                // aligned.
                gap.style.visibility = Visibility.Hidden;
            }
            else
            {
                // A runner 12.5 seconds behind gets "+" followed by the formatted gap.
                gap.text = "+" + TimeFormatter.Format(entry.Gap.TotalSeconds, TimeFormat.Style5);
            }
            
        }

        private async Task AddFriendButtonClicked(Func<string, Task> addFriendAction, string firebaseUid)
        {
            // With no action the button stays visible and nothing happens.
            if(addFriendAction == null)
            {
                return;
            }
            addFriendButton.SetDisplay(false);
            loadingSpinner.SetDisplay(true);

            try
            {
                await addFriendAction(firebaseUid);
            }
            catch(Exception)
            {
                loadingSpinner.SetDisplay(false);
                addFriendButton.SetDisplay(true);
                return;
            }

            loadingSpinner.SetDisplay(false);
            // After success the button stays hidden, so this row can't send the request twice.
            requestedIndicator.SetDisplay(true);
        }

        private void SetState(bool isFriend, bool isCurrentUser)
        {
            var background = Root.AssertQ("Background");
            // The friend case is checked first, so an entry marked as both friend and current user
            // gets friend styling and no add-friend button.
            if(isFriend)
            {
                friendIndicator.SetDisplay(true);
                background.EnableInClassList(FriendBackgroundColorClass, true);
                return;
            }
            if(isCurrentUser)
            {
                background.EnableInClassList(CurrentUserBackgroundColorClass, true);
                return;
            }
            addFriendButton.SetDisplay(true);
        }

        private void SetRank(int rank)
        {
            // Any rank of 3 or less, including zero or negative, gets an icon class such as
            // "rank-2". Higher ranks show text, so rank 7 displays as "7.".
            if (rank <= 3)
            {
                rankVE.EnableInClassList("icon-only", true);
                rankVE.EnableInClassList($"rank-{rank}", true);
            }
            else
            {
                rankVE.EnableInClassList("label-only", true);
                Label rankLabel = rankVE.AssertQ<Label>("Label");   
                rankLabel.text = $"{rank}.";
            }
        }
    }
}
