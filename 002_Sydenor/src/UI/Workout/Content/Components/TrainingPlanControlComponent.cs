/*
 * Joins, leaves and opens the next unit of a training plan. SetTrainingPlan must be called before
 * Join, Leave or GoToNextUnit, since all three read the stored plan. Join and Leave replace it
 * with the plan the manager returns and show an error toast if anything fails. Opening a workout
 * unit may first show an FTP test promo dialog, whose skip action does the navigation.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout.Content;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Dialogs.FtpTestPromo;
using Sydenor.UI.Common.Dialog;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Content.Components
{
    public class TrainingPlanControlComponent : MonoBehaviour
    {
        private ITrainingPlanManager trainingPlanManager;
        private TrainingPlanDetailViewModel trainingPlan;
        private IUserSettingsManager userSettingsManager;

        protected void Awake()
        {
            // Both services are resolved from the IoC container once, when Unity wakes the
            // component.
            this.trainingPlanManager = IoC.Get<ITrainingPlanManager>();
            this.userSettingsManager = IoC.Get<IUserSettingsManager>();
        }

        public void SetTrainingPlan(TrainingPlanDetailViewModel tp)
        {
            this.trainingPlan = tp;
        }

        public async Task Join()
        {
            try
            {
                var trainingPlanUpdated = await this.trainingPlanManager.RegisterAsync(this.trainingPlan.Id);
                // Unity reports a destroyed component as equal to null, so the result is stored
                // only if the component survived the await.
                if (this != null)
                {
                    this.trainingPlan = trainingPlanUpdated;
                }
            }
            catch
            {
                // Any exception leaves the stored plan as it was.
                ToastFactory.Create(ToastStyle.Error, I18n.Get("TrainingPlanDetailJoinFailed")).Show();
            }
        }

        public async Task Leave()
        {
            try
            {
                var trainingPlanUpdated = await this.trainingPlanManager.LeaveAsync(this.trainingPlan.Id);
                if (this != null)
                {
                    this.trainingPlan = trainingPlanUpdated;
                }
            }
            catch
            {
                ToastFactory.Create(ToastStyle.Error, I18n.Get("TrainingPlanDetailLeaveFailed")).Show();
            }
        }

        public void GoToNextUnit()
        {
            if (this.trainingPlan?.NextUnit == null)
            {
                return;
            }

            switch (this.trainingPlan.NextUnit.UnitType)
            {
                case UnitType.Workout:
                    // The navigation is passed as the skip action, so it runs either at once or
                    // from the promo dialog.
                    this.FtpPromo(() => UIController.Instance.ScreensController.Push(
                        new WorkoutDetailScreenAddress(this.trainingPlan.NextUnit.UnitId)));
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private bool IsFreshFtpTestNeeded()
        {
            // True when the last FTP test is more than 30 days before the current local time; e.g.
            // 31 days ago gives true and 29 days ago gives false.
            return this.userSettingsManager.GetLocalSettings().LastFtpTestDate <
                   System.DateTime.Now - TimeSpan.FromDays(30);
        }

        private void FtpPromo(Action skip)
        {
            // The dialog appears only when the plan asks for the promo and the last test is older
            // than 30 days.
            if (this.trainingPlan.ShouldShowFtpPromo && this.IsFreshFtpTestNeeded())
            {
                var dialog = UIRect.Create<FtpTestPromoDialog>();
                dialog.SetCancellable();
                dialog.SetSkipAction(skip);
                dialog.ShowDialog();
            }
            else
            {
                // Otherwise it navigates straight away.
                skip?.Invoke();
            }
        }
    }
}
