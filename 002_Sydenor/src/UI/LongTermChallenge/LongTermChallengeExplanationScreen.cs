/*
 * Shows an explanation of the long-term challenge from data given through Set: a title, a
 * description and an optional avatar-part reward. Before LoadViews has found the close button, Set
 * only stores the values. After that, Set writes them straight to the labels. LoadViews writes
 * whatever was stored, so Set and LoadViews may be called in either order.
 */
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.LongTermChallenge
{
    /// <summary>
    /// Explains the long-term challenge: its title, description and main reward, with one button
    /// that closes the screen. Set may be called before or after the views load.
    /// </summary>
    public class LongTermChallengeExplanationScreen : UitkScreen
    {
        private string title;
        private string description;
        private LongTermChallengeStageRewardAvatarPartData reward;
        private Button closeButton;

        public override string AnalyticName => "long-term-challenge/explanation";

        public void Set(string title, string description, LongTermChallengeStageRewardAvatarPartData reward)
        {
            this.title = title;
            this.description = description;
            this.reward = reward;
            // closeButton is null until LoadViews runs, so it shows whether the labels exist yet.
            if (closeButton != null)
            {
                ShowData();
            }
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            closeButton = root.AssertQ<Button>("CloseButton");
            closeButton.Clicked(Close);
            ShowData();
        }

        private void ShowData()
        {
            root.AssertQ<Label>("Title").text = title;
            root.AssertQ<Label>("Description").text = description;
            var rewardBox = root.AssertQ("Reward");
            // With no reward the whole reward box is hidden, and its inner labels keep whatever
            // they showed before.
            rewardBox.SetDisplay(reward != null);
            if (reward != null)
            {
                rewardBox.AssertQ<RemoteImage>("Image").Url = reward.ImageUrl;
                rewardBox.AssertQ<Label>("Title").text = reward.Title;
                rewardBox.AssertQ<Label>("Description").SetTextOrHide(reward.Description);
            }
        }

        /// <summary>
        /// Navigation starts on the close button, the only control this screen wires up.
        /// </summary>
        protected override void SetUpNavigation(UitkNavigation navigation) => navigation.Default = closeButton;
    }
}
