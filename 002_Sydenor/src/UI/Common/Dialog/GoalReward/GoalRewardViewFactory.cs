/*
 * Creates a GoalRewardView for a coin, experience or garage-item reward and shows it through a
 * ShowDialogCommand. Coin and experience views are hidden automatically after three seconds.
 * Garage-item views stay open until one of their own buttons dispatches the hide. The callback is
 * passed into the view, which runs it when the view is destroyed.
 */
using System;
using System.Threading.Tasks;
using Sydenor.UI.Common.Dialog.Command;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Dialog.GoalReward
{
    public static class GoalRewardViewFactory
    {
        public static void ShowCoinsReward(int coins, Action callback = null)
        {
            var rewardView = UIRect.Create<GoalRewardView>();
            rewardView.Set(coins, callback, GoalRewardView.RewardType.Coin);

            ShowRewardView(rewardView);
        }
        
        public static void ShowExperienceReward(int xp, Action callback = null)
        {
            var rewardView = UIRect.Create<GoalRewardView>();
            rewardView.Set(xp, callback, GoalRewardView.RewardType.Experience);
         
            ShowRewardView(rewardView);
        }
        
        public static void ShowGarageItemReward(string imageUrl, string itemTitle, Action callback = null)
        {
            var rewardView = UIRect.Create<GoalRewardView>();
            rewardView.Set(imageUrl, itemTitle, callback);
         
            ShowRewardView(rewardView, false);
        }
        
        #region Private Methods

        /// <summary>
        /// async void returns to the caller right after the show is dispatched; the later hide is
        /// dispatched after a 3-second Task.Delay, and nothing waits on that delay or cancels it.
        /// </summary>
        private static async void ShowRewardView(GoalRewardView rewardView, bool autoClose = true)
        {
            UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(rewardView));
            
            if (!autoClose)
                return;

            await Task.Delay(TimeSpan.FromSeconds(3));
            
            // The hide is dispatched even if the view was already closed some other way during the
            // delay.
            UIController.Instance.AppCommandDispatcher.Dispatch(new HideDialogCommand(rewardView));
        }

        #endregion
    }
}
